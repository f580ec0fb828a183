using System;
using System.Security.Cryptography;
using System.Text;

namespace ZalnoLor
{
    /// <summary>
    /// Encrypts the passwords kept in the settings file with Triple DES under the MD5 hash of the
    /// key.
    /// </summary>
    public class Crypto
    {
        public string Encrypt(string text, string key)
        {
            using (MD5 md5 = MD5.Create())
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.PKCS7;
                byte[] plain = Encoding.UTF8.GetBytes(text);
                using (ICryptoTransform encryptor = des.CreateEncryptor())
                {
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
                }
            }
        }
    }
}
