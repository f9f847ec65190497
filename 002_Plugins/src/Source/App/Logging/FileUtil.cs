/*
 * Reads and writes whole files as bytes or text, and closes each reader or writer in a finally
 * block. Reads lock out other openers unless allowSharedRead is true, which lets other handles
 * read at the same time. Writes create the file or truncate an existing one.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace App.Logging {
    public static partial class FileUtil {
        public static byte[] ReadAllBytes(string path) {
			return ReadAllBytes(path, false);
		}

		public static byte[] ReadAllBytes(string path, bool allowSharedRead) {
            var bytes = new List<byte>();
            BinaryReader reader = null;
			var share = FileShare.None;
			if (allowSharedRead) share = FileShare.Read;
			try {
				reader = new BinaryReader(File.Open(path, FileMode.Open, FileAccess.Read, share));
				// The loop ends only when ReadByte throws EndOfStreamException, which is caught
				// and ignored, so an empty file gives an empty array. Errors from File.Open, such
				// as a missing file, still propagate.
				while (true) {
					var value = reader.ReadByte();
					bytes.Add(value);
				}
			} catch (EndOfStreamException) {
			} finally {
				if (reader != null) reader.Close();
			}
            return bytes.ToArray();
        }

		public static string ReadAllText(string path, Encoding encoding) {
			return ReadAllText(path, encoding, false);
		}

		public static string ReadAllText(string path, Encoding encoding, bool allowSharedRead) {
			StreamReader reader = null;
			var share = FileShare.None;
			if (allowSharedRead) share = FileShare.Read;
			try {
				reader = new StreamReader(File.Open(path, FileMode.Open, FileAccess.Read, share), encoding);
				var text = reader.ReadToEnd();
				return text;
			} finally {
				if (reader != null) reader.Close();
			}
		}

		public static void WriteAllBytes(byte[] data, string path) {
			BinaryWriter writer = null;
			try {
				// FileMode.Create replaces any earlier content rather than appending to it.
				writer = new BinaryWriter(File.Open(path, FileMode.Create));
				writer.Write(data);
			} finally {
				if (writer != null) writer.Close();
			}
		}

        public static void WriteAllText(string text, string path, Encoding encoding) {
            StreamWriter writer = null;
            try {
                writer = new StreamWriter(File.Open(path, FileMode.Create), encoding);
                writer.Write(text);
            } finally {
                if (writer != null) writer.Close();
            }
        }

		public static string CombineWithBaseDirectory(string relativePath) {
			// If relativePath is rooted, Path.Combine returns it unchanged and ignores the
			// assembly directory.
			return Path.Combine(PlatformInfo.GetAssemblyDirectory(), relativePath);
		}
	}
}
