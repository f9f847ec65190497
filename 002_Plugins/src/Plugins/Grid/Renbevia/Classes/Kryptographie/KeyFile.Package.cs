using System.IO;

namespace App.Logging
{
   /// <summary>
   /// KeyFile under the names the package reader (ProductManifest2, which calls it CryptoStream) uses:
   /// the three switches are the file id, the compression and the passive file id; GetString is the file id read.
   /// </summary>
   public partial class KeyFile
   {
      public void SetDecrypt(bool value)
      {
         SetUseFileId(value);
      }

      public void SetCompress(bool value)
      {
         SetDataCompressed(value);
      }

      public void SetShowConsole(bool value)
      {
         SetPassiveFileId(value);
      }

      public void SetKey(byte[] key)
      {
         SetCryptKey(key);
      }

      public void CryptoBuff2Str(byte[] source, bool useProtectedKey)
      {
         DecryptData(source, useProtectedKey);
      }

      public void CryptoFile2Buff(string source, ref MemoryStream ms, bool useProtectedKey)
      {
         DecryptFileToStream(source, ref ms, useProtectedKey);
      }

      public string GetString()
      {
         return GetFileIdText();
      }
   }
}
