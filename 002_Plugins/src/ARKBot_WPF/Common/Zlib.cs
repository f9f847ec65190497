/*
 * Compresses and decompresses zlib-format data with Ionic.Zlib, working between files, streams,
 * byte arrays and strings. The whole-file helpers read the entire input into memory and use the
 * one-shot buffer methods. CompressFile instead streams the file through CompressStream, and
 * disposing CompressStream's zlib stream closes the output file. CompressToMemory keeps its buffer
 * open until the zlib trailer is written, then copies the buffer out.
 */
using System.IO;

using Ionic.Zlib;

namespace App.Logging
{
	public static class Compression
	{
		public static void CompressFile(string i, string o, CompressionLevel level)
		{
			using (System.IO.FileStream inf = System.IO.File.OpenRead(i))
			{
				// This stream is not disposed here; CompressStream's zlib stream closes it when
				// disposed.
				System.IO.Stream outf = System.IO.File.Create(o);
				CompressStream(inf, ref outf, level);
			}
		}

		/// <summary>
		/// Compresses a stream into the specified output stream, using the
		/// specified CompressionLevel. The output stream is closed afterwards.
		/// </summary>
		public static void CompressStream(System.IO.Stream i, ref System.IO.Stream o, CompressionLevel level)
		{
			using (System.IO.Stream compressionStream = new ZlibStream(o, CompressionMode.Compress, level))
			{
				byte[] buffer = new byte[32767];
				int n;
				// Reads from i's current position to its end; unlike CompressToMemory, the input
				// is not rewound first.
				while ((n = i.Read(buffer, 0, buffer.Length)) != 0)
				{
					compressionStream.Write(buffer, 0, n);
				}
			}
		}

		public static byte[] CompressBytes(byte[] data)
		{
			return ZlibStream.CompressBuffer(data);
		}

		public static void CompressTextToFile(string s, string d)
		{
			FileUtil.WriteAllBytes(ZlibStream.CompressBuffer(FileUtil.ReadAllBytes(s)), d);
		}

		public static byte[] CompressString(string s)
		{
			return ZlibStream.CompressString(s);
		}

		/// <summary>
		/// Writes a stream through a zlib stream into a memorystream.
		/// </summary>
		public static MemoryStream CompressToMemory(System.IO.Stream compressMe, CompressionLevel level)
		{
			MemoryStream outStream = new MemoryStream();
			// Rewinds so the whole stream is compressed, which requires a seekable input.
			compressMe.Position = 0;

			// Passing leaveOpen as true keeps outStream usable after Close writes the zlib
			// trailer.
			Stream compressionStream = new ZlibStream(outStream, CompressionMode.Compress, level, true);
			{
				byte[] buffer = new byte[255];
				int n;
				while ((n = compressMe.Read(buffer, 0, buffer.Length)) != 0)
				{
					compressionStream.Write(buffer, 0, n);
				}
			}

			compressionStream.Close();

			// Return results
			MemoryStream o = new MemoryStream();
			outStream.WriteTo(o);
			

			outStream.Close();

			// WriteTo leaves o's position at its end, so callers must rewind it before reading.
			return o;
		}

		public static byte[] DecompressBytes(byte[] data)
		{
			return ZlibStream.UncompressBuffer(data);
		}

		public static void DecompressTextToFile(string s, string d)
		{
			FileUtil.WriteAllBytes(ZlibStream.UncompressBuffer(FileUtil.ReadAllBytes(s)), d);
		}
	}
}
