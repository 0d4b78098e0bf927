using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SecurityLic
{
    /// <summary>
    /// AES encryption of the licence file, with a key made from the given key string.
    /// The random IV leads the cipher text, and the whole is carried as Base64 text.
    /// </summary>
    public class Security
    {
        private byte[] key;

        public Security(string keyText)
        {
            using (SHA256 sha = SHA256.Create())
            {
                key = sha.ComputeHash(Encoding.UTF8.GetBytes(keyText));
            }
        }

        public string EncryptData(string data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] plain = Encoding.UTF8.GetBytes(data);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        public string DecryptData(string data)
        {
            byte[] all = Convert.FromBase64String(data);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = all.Take(16).ToArray();
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(all, 16, all.Length - 16);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
