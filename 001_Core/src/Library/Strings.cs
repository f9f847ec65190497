namespace Norvinia
{
    /// <summary>
    /// Texts of the Norvinia.Conversions and Norvinia.Cryptography libraries.
    /// </summary>
    internal static class Strings
    {
        internal static string ConvertingBytesToString { get { return " "; } }
        internal static string DataCantDecompressInput { get { return "The decrypted data cannot be decompressed"; } }
        internal static string Cryptography_BufferDoesNotContainDataToProtect { get { return "The key buffer does not hold a protected key"; } }
        internal static string Cryptography_CRCError { get { return "The encrypted data has a wrong checksum"; } }
        internal static string Cryptography_CryptedDataHeaderBroken { get { return "The header of the encrypted data is broken"; } }
        internal static string Cryptography_CertificateFileNotFound { get { return "The certificate file was not found"; } }
        internal static string Cryptography_CertificateNotAsymmetric { get { return "The certificate holds no asymmetric key: "; } }
        internal static string Cryptography_KeyIsNotRSAType { get { return "The certificate key is not an RSA key"; } }
        internal static string Cryptography_HashAlgorithmForVerification { get { return "SHA256withRSA"; } }
    }
}
