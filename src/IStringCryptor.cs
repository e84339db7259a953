using System;

namespace 加密大宝包.BLL
{
    /// <summary>
    /// 加密和解密字符串的接口
    /// </summary>
    public interface IStringCryptor
    {
        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="inputStr">要加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        string Encrypt(string inputStr);

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="cryptString">要解密的字符串</param>
        /// <returns>解密后的字符串</returns>
        string Decrypt(string cryptString);
    }
}
