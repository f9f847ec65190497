namespace Norvinia.Cryptography
{
    /// <summary>
    /// Available methods to protect a Key using a password. The methods have quite big differences,
    /// i.e the DESAlgorithm exports a IV array, and the SimpleAlgorithm is more simple. They are primarily
    /// to be used to protect different circunstances and may change acording to other factors as key type.
    /// (feature in development)
    /// </summary>
    public enum KeyProtectorMethods
    {
        DESAlgorithm = 1,
        SimpleAlgorithm = 2
    }

    public struct KeyProtectorData
    {
        public byte[] key;
        public byte[] IV;
        public int length;
    }
}
