/*
 * Supplies Rc6Cryptor instances for file encryption, keyed with the password's UTF-8 bytes.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace 加密大宝包.BLL
{
    public class Rc6FileCryptor:FileCryptor
    {
        public  Rc6FileCryptor(bool afterDelete, String pwd, byte[] iv)
            : base(afterDelete)
        {
            this.pwd = pwd;
            this.iv = iv;
        }

        public override SymmetricAlgorithm GetEnCryptor()
        {
            SymmetricAlgorithm enCryptor = Rc6Cryptor.Create();//创建一个RC6对称算法对象  
            // The Key setter pads these bytes to a multiple of 32.
            enCryptor.Key = Encoding.UTF8.GetBytes(pwd);//创建一个key变量  
            // The IV setter throws CryptographicException for any IV longer than one byte; null,
            // empty or one-byte values are dropped.
            enCryptor.IV = iv;//创建一个IV变量 
            return enCryptor;
        }

        public override SymmetricAlgorithm GetDeCryptor()
        {
            SymmetricAlgorithm deCryptor = Rc6Cryptor.Create();//创建一个RC6对称算法对象  
            deCryptor.Key = Encoding.UTF8.GetBytes(pwd);//创建一个key变量  
            deCryptor.IV = iv;//创建一个IV变量 
            return deCryptor;
        }
    }
}
