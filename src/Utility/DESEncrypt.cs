/*
 * Decodes the Base64 input and decrypts it with DES under the key and IV fixed in the class,
 * returning the UTF-8 text. Malformed Base64 throws FormatException, and a wrong key or damaged
 * data usually fails the padding check with CryptographicException.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Utility
{
    /// <summary>
    /// DES 解密：ObjectSetting.ini 中的连接字符串以 DES(CBC, PKCS7) 加密后按 Base64 保存
    /// </summary>
    public class DESEncrypt
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("Gw8kP2sQ");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("r5Tn1mZx");

        public static string DesDecrypt(string encrypted)
        {
            using (DES des = DES.Create())
            using (ICryptoTransform decryptor = des.CreateDecryptor(Key, IV))
            {
                byte[] data = Convert.FromBase64String(encrypted);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
