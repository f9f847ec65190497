namespace Norvinia
{
    /// <summary>
    /// Texts of the Norvinia.Conversions and Norvinia.Cryptography libraries.
    /// </summary>
    internal static class Strings
    {
        internal static string ConvertingBytesToString { get { return " "; } }
        internal static string Cryptography_CertificateFileNotFound { get { return "The certificate file was not found"; } }
        internal static string Cryptography_CertificateNotAsymmetric { get { return "The certificate holds no asymmetric key: "; } }
        internal static string Cryptography_KeyIsNotRSAType { get { return "The certificate key is not an RSA key"; } }
        internal static string Cryptography_HashAlgorithmForVerification { get { return "SHA256withRSA"; } }
    }
}
