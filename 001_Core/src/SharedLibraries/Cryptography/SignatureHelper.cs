/*
 * Checks a Base64 signature over a byte array against an RSA public key that BouncyCastle reads
 * from a PEM file; the name of the signer algorithm comes from a resource string.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using System;
using System.IO;

namespace Norvinia.Cryptography
{
    public class SignatureHelper
    {
        public bool VerifySignature(byte[] inputDataToVerify, string signedtDataAsEncodedString, string certificateFullPath)
        {
            var pubKey = GetPublicKey(certificateFullPath);
            // Keys that are not RSA are rejected before verification, and Init(false, ...) puts
            // the signer in verify mode.
            if (!(pubKey is RsaKeyParameters))
            {
                throw new Exception($"{Strings.Cryptography_KeyIsNotRSAType}");
            }

            var verifier = SignerUtilities.GetSigner(Strings.Cryptography_HashAlgorithmForVerification);
            verifier.Init(false, pubKey);

            verifier.BlockUpdate(inputDataToVerify, 0, inputDataToVerify.Length);
            // Invalid Base64 throws FormatException instead of returning false; a well-formed but
            // wrong signature returns false.
            var sig = Convert.FromBase64String(signedtDataAsEncodedString);
            var result = verifier.VerifySignature(sig);
            return result;
        }

        private AsymmetricKeyParameter GetPublicKey(string certificateFullPath)
        {
            if (!File.Exists(certificateFullPath))
            {
                throw new FileNotFoundException(Strings.Cryptography_CertificateFileNotFound, certificateFullPath);
            }

            using (var sr = File.OpenText(certificateFullPath))
            {
                // Only the first PEM object is read, and it must itself be a key parameter. An
                // empty file yields null, and the error message then has nothing appended.
                var result = new PemReader(sr).ReadObject();
                if (!(result is AsymmetricKeyParameter asymmetricKeyParameter))
                {
                    throw new Exception(Strings.Cryptography_CertificateNotAsymmetric + result?.GetType().ToString());
                }

                return asymmetricKeyParameter;
            }
        }
    }
}
