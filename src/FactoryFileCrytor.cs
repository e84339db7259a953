/*
 * Picks a FileCryptor subclass from an algorithm name and passes the delete flag, password and
 * vector through unchanged.
 */
using System;

namespace 加密大宝包.BLL
{
    public class FactoryFileCrytor
    {
        public FactoryFileCrytor()
        {
        }

        /// <summary>
        /// 初始化一个工厂实例的方法
        /// </summary>
        /// <param name="algorithm">传入不同的密码算法</param>
        /// <param name="afterDelete">确定是是否删除源文件</param>
        /// <param name="pwd">用于加密和解密文件的密码</param>
        /// <param name="iv">算法所需的向量</param>
        /// <returns>返回一个FileCryptor实例，可以用其来进行加密和解密文件等操作</returns>
        public static FileCryptor Get(bool afterDelete,string algorithm, string pwd, Byte[] iv)
        {
            // The match is exact and case-sensitive, so "RC4" does not match, and a null algorithm
            // throws here.
            if (algorithm.Equals("rc4"))
            {
                return new Rc4FileCryptor(afterDelete, pwd, iv);
            }
            else if (algorithm.Equals("rc6"))
            {
                return new Rc6FileCryptor(afterDelete, pwd, iv);
            }
            else
            {
                // Any other name yields null, so callers must check the result before use.
                return null;
            }
        }
    }
}
