using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// Reversible encryption of short strings (such as passwords) into Base64 text that can stand
    /// in a settings file: AES with a key derived from a fixed phrase and a random IV stored in
    /// front of the cipher text. A blank stays blank.
    /// </summary>
    public class EncryptDecrypt
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("LorlaVel.VSF.Settings");

        public string EncryptData(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return "";
            }
            using (Aes aes = CreateAes())
            {
                aes.GenerateIV();
                using (MemoryStream stream = new MemoryStream())
                {
                    stream.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(plainText);
                        crypto.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
        }

        public string DecryptData(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return "";
            }
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = CreateAes())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes("LorlaVel settings protection", Salt, 1000))
            {
                aes.Key = derive.GetBytes(32);
            }
            return aes;
        }
    }
}
