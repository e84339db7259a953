using System;

namespace 加密大宝包.BLL
{
    /// <summary>
    /// 加密和解密文件的接口
    /// </summary>
    public interface IEncryptFile
    {
        /// <summary>
        /// 加密文件
        /// </summary>
        /// <param name="filepath">加密文件的路径</param>
        void Encrypt(string filepath);

        /// <summary>
        /// 解密文件
        /// </summary>
        /// <param name="filepath">解密文件的路径</param>
        void Decrypt(string filepath);
    }
}
