using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Raltero.Network
{
    /// <summary>
    /// Hashing and signing for proxy requests, and encryption with the proxy's public
    /// certificate.
    /// </summary>
    public static class CryptoUtility
    {
        /// <summary>
        /// The proxy's certificate; the start loads it from the file named in its settings.
        /// </summary>
        public static X509Certificate2 Certificate { get; private set; }

        public static void LoadCertificate(string pemPath)
        {
            Certificate = X509Certificate2.CreateFromPem(File.ReadAllText(pemPath));
        }

        /// <summary>
        /// RSA-OAEP with the certificate's public key, as base64; null stays null.
        /// </summary>
        public static string EncryptWithCertificate(string plainText)
        {
            if (plainText == null) { return null; }
            if (Certificate == null) { throw new InvalidOperationException("No proxy certificate is loaded"); }
            using (RSA rsa = Certificate.GetRSAPublicKey())
            {
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(plainText), RSAEncryptionPadding.OaepSHA1));
            }
        }

        public static byte[] ComputeMd5Hash(string text)
        {
            return MD5.HashData(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Lowercase hex, two digits a byte.
        /// </summary>
        public static string ByteArrayToHexString(byte[] bytes)
        {
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }

        /// <summary>
        /// HMAC-SHA256 of the message under the key, as base64 or lowercase hex.
        /// </summary>
        public static string HMACUsingSHA256(string message, string key, bool base64Encode)
        {
            byte[] hash = HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(message));
            return base64Encode ? Convert.ToBase64String(hash) : ByteArrayToHexString(hash);
        }
    }
}
