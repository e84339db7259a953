/*
 * Encrypts a string to Base64 and back with Rc6Cryptor, keyed by the password's UTF-8 bytes.
 * Encrypt writes the string's UTF-8 bytes through an encrypting CryptoStream into memory and
 * Base64-encodes the result. Decrypt Base64-decodes the text, runs it through a decrypting stream
 * the same way and reads the bytes back as UTF-8.
 */
using System;
using System.Linq;
using System.Text;

using System.Security.Cryptography;
using System.IO;

namespace 加密大宝包.BLL
{
    public class Rc6StringCryptor:IStringCryptor
    {
        private String pwd;
        public Rc6StringCryptor(String pwd)
        {
            this.pwd = pwd;
        }

        public string Decrypt(string cryptString)
        {
            SymmetricAlgorithm deCryptor = Rc6Cryptor.Create();//创建RC6加密对象  
            // Throws FormatException for text that is not valid Base64, before any key is set.
            Byte[] encryptedBytes = Convert.FromBase64String(cryptString);
            deCryptor.Key = Encoding.UTF8.GetBytes(pwd);//创建一个key变量  
            deCryptor.IV = null;//创建一个IV变量,这里可以是null,加密和解密的IV变量必须一致,否则结果将有所不同  
            MemoryStream deMemoryStream = new MemoryStream();//内存流   
            // The no-argument CreateDecryptor reads the Key and IV properties, so Key must be set
            // before this line.
            CryptoStream deStream = new CryptoStream(deMemoryStream, deCryptor.CreateDecryptor(), CryptoStreamMode.Write); //把内存流对象包装成加密流对象  
            deStream.Write(encryptedBytes, 0, encryptedBytes.Length);
            // FlushFinalBlock ends with a TransformFinalBlock call. Here that decrypts the rest
            // and strips padding; in Encrypt it pads the tail to 16 bytes.
            deStream.FlushFinalBlock();
            Byte[] decryptedBytes = deMemoryStream.ToArray();//把内存流对象写入字节数组中  
            deStream.Close();
            deMemoryStream.Close();
            return Encoding.UTF8.GetString(decryptedBytes);

        }

        public string Encrypt(string inputStr)
        {
            
            SymmetricAlgorithm enCryptor = Rc6Cryptor.Create();//创建RC6加密对象  
            byte[] encryptBytes = Encoding.UTF8.GetBytes(inputStr);
            enCryptor.Key = Encoding.UTF8.GetBytes(pwd);//创建一个key变量  
            // Null passes the IV setter's check and is ignored, as RC6Transform uses no IV.
            enCryptor.IV = null;//创建一个IV变量,这里可以是null,加密和解密的IV变量必须一致,否则结果将有所不同  
            MemoryStream enMemoryStream = new MemoryStream();//内存流   
            CryptoStream enStream = new CryptoStream(enMemoryStream, enCryptor.CreateEncryptor(), CryptoStreamMode.Write);
            enStream.Write(encryptBytes, 0, encryptBytes.Length);
            enStream.FlushFinalBlock();
            Byte[] encryptedBytes = enMemoryStream.ToArray();//把内存流对象写入字节数组中  
            enStream.Close();
            enMemoryStream.Close();
            return Convert.ToBase64String(encryptedBytes);
        }
    }
}
