using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EnCode
{
    /// <summary>
    /// Encrypts a text deterministically: the same text always gives the same Base64 string, so
    /// Class1.PDFSigner can compare the encrypted certificate serial number with the key its
    /// caller passes.
    /// </summary>
    public class Cryptograpy
    {
        private const string PassPhrase = "pdfSigner.Class1 serial key";
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("EnCode.Cryptograpy");

        public string Encrypt(string text)
        {
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(PassPhrase, Salt, 1000))
            using (Aes aes = Aes.Create())
            {
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
                using (MemoryStream output = new MemoryStream())
                {
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(text);
                        crypto.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }
    }
}
