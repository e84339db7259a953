/*
 * Hashes the UTF-8 bytes of a string with MD5 and returns the 16-byte digest as a lowercase hex
 * string.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace 加密大宝包.BLL
{
    public class Md5
    {
        /// <summary>
        /// 计算字符串的MD5值
        /// </summary>
        /// <param name="str">要计算的字符串，按UTF-8编码</param>
        /// <returns>32个字符的十六进制MD5值</returns>
        public static string MyMD5String(string str)
        {
            Byte[] hash;
            using (MD5 md5 = MD5.Create())
            {
                hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
            }
            StringBuilder sb = new StringBuilder();
            foreach (Byte b in hash)
            {
                // The x2 format writes each byte as two lowercase hex digits, so 10 becomes 0a and
                // 16 bytes give 32 characters.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
