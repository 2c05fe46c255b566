using System;
using System.Security.Cryptography;
using System.Text;

namespace QuasaLia.WACommon.Security
{
    public class MD5Encryptor
    {
        // The MD5 hash of the string's UTF-8 bytes in 32 hex digits.
        public string MD5HashFromString(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
            }
        }
    }
}
