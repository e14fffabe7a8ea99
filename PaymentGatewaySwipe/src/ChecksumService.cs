/*
 * Computes SHA-256 digests of a stream or a file as lowercase hex text; both public methods share
 * one private helper, and the file overload opens the file read-only and closes it afterwards.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace PaymentGatewaySwipe
{
    public class ChecksumService
    {
        public string CalculateChecksum(Stream stream)
        {
            return CalculateSha256SumHex(stream);
        }

        public string CalculateCheckSum(string filePath)
        {
            using (var fileHashStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return CalculateSha256SumHex(fileHashStream);
            }
        }

        private string CalculateSha256SumHex(Stream stream)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                var arrayBytes = sha256.ComputeHash(stream);
                // Dashes between the hex pairs are removed and the text is lowercased: bytes AB 01
                // give ab01, so a SHA-256 digest is always 64 characters.
                return BitConverter.ToString(arrayBytes).Replace("-", String.Empty).ToLower();
            }
        }
    }
}
