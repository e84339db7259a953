/*
 * Supplies RC4 SymmetricAlgorithm objects from Mono.Security for file encryption, keeping the
 * password and IV in members this class inherits.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Mono.Security.Cryptography;

namespace 加密大宝包.BLL
{
    public class Rc4FileCryptor:FileCryptor
    {
        public Rc4FileCryptor(bool afterDelete, String pwd, byte[] iv)
            : base(afterDelete)
        {
            this.pwd = pwd;
            this.iv = iv;
        }

        public override SymmetricAlgorithm GetEnCryptor()
        {
            SymmetricAlgorithm enCryptor = RC4.Create();//创建一个RC4对称算法对象  
            // The key is the UTF-8 bytes of the string Md5.MyMD5String returns for pwd, not the
            // raw password.
            enCryptor.Key = Encoding.UTF8.GetBytes(Md5.MyMD5String(pwd));//创建一个key变量  
            enCryptor.IV =iv;//创建一个IV变量 
            return enCryptor;
        }

        public override SymmetricAlgorithm GetDeCryptor()
        {
            // Built exactly like the encryptor, because RC4 XORs a keystream and the same setup
            // reverses it.
            SymmetricAlgorithm deCryptor = RC4.Create();//创建一个RC4对称算法对象  
            deCryptor.Key = Encoding.UTF8.GetBytes(Md5.MyMD5String(pwd));//创建一个key变量  
            deCryptor.IV = iv;//创建一个IV变量 
            return deCryptor;
        }
    }
}
