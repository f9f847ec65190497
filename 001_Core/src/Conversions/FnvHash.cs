/*
 * Hashes a string to 32 bits by XOR-ing each character in and multiplying; a null string hashes to
 * 0.
 */
namespace Conversions
{
	internal sealed class FnvHash
	{
		internal static uint Fnv1aHash(string value)
		{
			uint hash = 0u;
			if (value != null)
			{
				hash = 2166136261u;
				for (int index = 0; index < value.Length; index++)
				{
					hash = (value[index] ^ hash) * 16777619u;
				}
			}
			return hash;
		}
	}
}
