/*
 * Encrypts and decrypts single files using a format of a 256-byte plain-text header followed by
 * the data, transformed in 512000-byte chunks by a SymmetricAlgorithm that subclasses supply
 * through GetEnCryptor and GetDeCryptor. Encrypt writes a .enc file beside the source. Its header
 * records a short password check value, the original extension, and either the original name or a
 * placeholder. Decrypt reads that header back, compares the check value, and recreates the file
 * beside the .enc file. Both methods report failures through LogEventHander and raise
 * InfoEventHander when they finish with a file, including after a reported failure. Both may send
 * their input to the recycle bin when afterDelete was set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using Microsoft.VisualBasic;
using System.Security;
using Microsoft.VisualBasic.FileIO;

namespace 加密大宝包.BLL
{    
    public abstract class FileCryptor : IEncryptFile
    {
        /// <summary>
        /// Set only by the constructor and read at the end of Encrypt and Decrypt.
        /// </summary>
        private Boolean afterDelete;//是否加密后删除源文件
        /// <summary>
        /// Protected so subclasses can read it; Encrypt passes it to GetFileHeader and IsPwdCorrect
        /// compares against it.
        /// </summary>
        protected string pwd;//密码
        protected Byte[] iv;//向量

        /// <summary>
        /// Defaults to false and must be set before Encrypt runs, because Encrypt reads it to
        /// choose both the output name and what the header stores; Decrypt never reads it and
        /// follows the header instead.
        /// </summary>
        public Boolean EncryptName;//是否加密加密后文件名字

        /// <summary>
        /// Called once per Encrypt call; every chunk then takes a fresh transform from
        /// CreateEncryptor on this one instance.
        /// </summary>
        public abstract SymmetricAlgorithm GetEnCryptor();//提供获取加密者实例的方法，由子类实现
        /// <summary>
        /// Decrypt sets Padding on the returned instance before each chunk, so that setting changes
        /// on whatever object this returns.
        /// </summary>
        public abstract SymmetricAlgorithm GetDeCryptor();//提供获取解密者实例的方法，由子类实现


        /// <summary>
        /// 事件，用来在需要的时候通知其他类一个文件已经处理完毕
        /// </summary>
        public event EventHandler<InfoArgs> InfoEventHander;

        /// <summary>
        /// 事件，用来使其他类可以得到操作的日志
        /// </summary>
        public event EventHandler<InfoArgs> LogEventHander;

        public FileCryptor(Boolean afterDelete)
        {
            this.afterDelete = afterDelete;
        }
        /// <summary>
        /// 公共加密文件的方法（方法层次）
        /// </summary>
        /// <param name="filepath">加密文件的路径</param>
        public void Encrypt(string filepath)
        {
            // Example: for C:\d\a.txt this gives filePathNoExtension C:\d\a, path C:\d, filename a
            // and extension txt; a file with no extension gets an empty extension and keeps its
            // full name.
            string tempFilepath = Path.GetFullPath(filepath);
            string filePathNoExtension = tempFilepath.Substring(0, tempFilepath.Length - Path.GetExtension(tempFilepath).Length);//文件的路径不包含后缀名
            string path = tempFilepath.Substring(0, tempFilepath.LastIndexOf(Path.DirectorySeparatorChar));//文件所在目录
            string filename = filePathNoExtension.Remove(0, tempFilepath.LastIndexOf(Path.DirectorySeparatorChar) + 1);//文件的名字
            string filenamenew = filename;//加密之后的名字，暂时不变，如果开启加密名字，会改变
            string extension = Path.GetExtension(tempFilepath).TrimStart('.');//文件的后缀名，没有时为空

            FileStream fin = null;
            FileStream fout = null;

            try
            {
                fin = new FileStream(tempFilepath, FileMode.Open);//创建文件输入流

                // The random name is the first six characters of a new GUID, so the real name then
                // survives only inside the header.
                if (EncryptName)//如果开启了名字加密
                {
                    //创建加密文件的时候，使用GUID加密
                    filenamenew = Guid.NewGuid().ToString().Substring(0, 6);
                }

                //创建加密后的文件，源文件本身就是.enc文件时不覆盖它
                if ((path + Path.DirectorySeparatorChar + filenamenew + ".enc").Equals(tempFilepath))
                {
                    throw new IOException();
                }
                fout = new FileStream(path + Path.DirectorySeparatorChar + filenamenew + ".enc", FileMode.Create);
            }
            catch
            {
                // Both events fire even on failure, so a listener counting finished files still
                // sees this one; only the input stream needs disposing, because fout is assigned
                // last and is never open when an earlier step throws.
                InfoArgs e = new InfoArgs(filepath + "打开文件失败，可能是因为文件被占用或权限问题。");
                this.OnLogEvent(e);
                InfoArgs e1 = new InfoArgs(filepath);
                this.OnInfoEvent(e1);
                if (fin != null)
                {
                    fin.Dispose();
                }

                return;
            }

            BufferedStream bis = new BufferedStream(fin);
            BufferedStream bos = new BufferedStream(fout);


            Int32 bufferSize = 512000;
            Byte[] buffer = new Byte[bufferSize];
            Int32 count;

            Byte[] fileHeader;
            // With name encryption the real base name goes into the header; otherwise a fixed
            // placeholder is stored, which Decrypt recognises and replaces with the .enc file's
            // own name.
            if (EncryptName)
            {
                fileHeader = GetFileHeader(pwd, extension, filename);
            }
            else
            {
                fileHeader = GetFileHeader(pwd, extension, "yzhyzhhaha");
            }

            // The empty .enc file created above is closed and removed so that no half-made output
            // remains.
            if (fileHeader == null)//文件头放不下时不加密这个文件
            {
                bis.Close();
                bos.Close();
                File.Delete(path + Path.DirectorySeparatorChar + filenamenew + ".enc");
                InfoArgs e = new InfoArgs(filepath + "文件名太长，文件没有加密。");
                this.OnLogEvent(e);
                InfoArgs e1 = new InfoArgs(filepath);
                this.OnInfoEvent(e1);
                return;
            }
            
            // The header is written unencrypted and always takes exactly 256 bytes, which is the
            // offset where Decrypt starts reading the transformed data.
            bos.Write(fileHeader, 0, fileHeader.Length);
            bos.Flush();

            SymmetricAlgorithm encryptor = GetEnCryptor();

            // Each read of up to 512000 bytes is encrypted as a separate, completed message, with
            // a new transform per chunk and FlushFinalBlock at its end; any padding the algorithm
            // adds is therefore applied per chunk, and an output chunk may be longer than its
            // input.
            while ((count = bis.Read(buffer, 0, bufferSize)) > 0)
            {

                // A short read, normally the last one, is copied into an exactly sized array so
                // that stale bytes left from a previous, larger read are not encrypted.
                if (count < bufferSize)
                {
                    MemoryStream memoryStream = new MemoryStream();
                    CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor.CreateEncryptor(), CryptoStreamMode.Write);
                    Byte[] smallbuffer = new Byte[count];
                    Array.Copy(buffer, smallbuffer, count);
                    cryptoStream.Write(smallbuffer, 0, smallbuffer.Length);
                    cryptoStream.FlushFinalBlock();
                    Byte[] encryptedBytes = memoryStream.ToArray();
                    bos.Write(encryptedBytes, 0, encryptedBytes.Length);
                    cryptoStream.Close();
                    memoryStream.Close();
                }
                else
                {
                    MemoryStream memoryStream = new MemoryStream();
                    CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor.CreateEncryptor(), CryptoStreamMode.Write);
                    cryptoStream.Write(buffer, 0, buffer.Length);
                    cryptoStream.FlushFinalBlock();
                    Byte[] encryptedBytes = memoryStream.ToArray();
                    cryptoStream.Close();
                    memoryStream.Close();
                    bos.Write(encryptedBytes, 0, encryptedBytes.Length);
                }

                bos.Flush();

            }//while

            // Closing the buffered streams flushes and closes the file streams under them, so the
            // Close calls that follow have no further effect.
            bis.Close();//关闭输入流
            bos.Close();//关闭输出流

            fin.Close();
            fout.Close();

            // Completion is announced before the optional deletion below.
            InfoArgs info = new InfoArgs(filepath);
            this.OnInfoEvent(info);

            // The source goes to the recycle bin rather than being removed outright, and
            // OnlyErrorDialogs means only error dialogs are shown.
            if (afterDelete)
            {
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(filepath,
        UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            }
        }

        /// <summary>
        /// 获得文件头
        /// </summary>
        /// <param name="pwd">要加密的密码</param>
        public Byte[] GetFileHeader(string pwd, string filetype, string filename)
        {
            // The check value is the first six characters of Md5.MyMD5String, applied to the
            // Rc6StringCryptor encryption of the password. The fixed text takes 40 bytes plus
            // those six characters, leaving the rest of the 256 for the extension and the name.
            string str = "{start userpwd:" + Md5.MyMD5String(new Rc6StringCryptor(pwd).Encrypt(pwd)).Substring(0, 6)
                + ",fileType:" + filetype + ",filename:" + filename + " end}";
            Byte[] buffer = Encoding.UTF8.GetBytes(str);
            // Names with multibyte characters take several UTF-8 bytes each, so this limit counts
            // encoded bytes, not characters.
            if (buffer.Length > 256)//超过256字节的文件头放不下，返回null
            {
                return null;
            }
            // Each fill byte holds the fill count: a 200-byte header gets 56 bytes of value 56,
            // and a header of exactly 256 bytes gets none.
            buffer = padding(256, buffer.Length, buffer);

            return buffer;
        }

        /// <summary>
        /// 判断用户输入的密码是否和文件中的密码相同
        /// </summary>
        /// <param name="inputPwd">用户输入的密码</param>
        /// <param name="readPwd">从文件中读取到的密码</param>
        /// <returns></returns>
        public bool IsPwdCorrect(string inputPwd, string readPwd)//这里的inputpwd已经没什么卵用了
        {
            // The pwd field is compared in two forms: the first test uses the MD5 string of the
            // plain password, and the second uses exactly the value GetFileHeader writes, so
            // headers holding either form pass.
            if (Md5.MyMD5String(pwd).Substring(0, 6).Equals(readPwd))
            {
                return true;
            }
            else if (Md5.MyMD5String(new Rc6StringCryptor(pwd).Encrypt(pwd)).Substring(0, 6).Equals(readPwd))
            {
                return true;
            }
            else
            {
                return false;
            }             

        }

        /// <summary>
        /// 用来补文件头的0的方法
        /// </summary>
        /// <param name="inputBlockSize">你的文件头需要扩充到多少字节，例如256</param>
        /// <param name="inputCount">你的文件头原本是多少个字节</param>
        /// <param name="inputBuffer">你的文件头字节数组</param>
        private Byte[] padding(int inputBlockSize, int inputCount, Byte[] inputBuffer)
        {
            // inputCount must not exceed inputBlockSize, which GetFileHeader ensures before
            // calling; with the header's fixed text, the fill count stays far below 256 and fits
            // the byte cast.
            Byte[] temp = new Byte[inputBlockSize];
            int paddingSize = inputBlockSize - inputCount;
            for (int i = 0; i < inputCount; i++)
            {
                temp[i] = inputBuffer[i];
            }
            for (int i = inputCount; i < inputBlockSize; i++)
            {
                temp[i] = (byte)(paddingSize);
            }
            return temp;
        }

        /// <summary>
        /// 公共解密文件的方法（方法层次）
        /// </summary>
        /// <param name="filepath">解密文件的路径</param>
        public void Decrypt(string filepath)
        {
            FileStream txtInput;
            Byte[] result = new Byte[256];
            string txtResult = "";
            try
            {

                // Only the first 256 bytes, the size Encrypt writes, are read here; the file is
                // closed and opened again below for the body.
                txtInput = new FileStream(filepath, FileMode.Open);
                txtInput.Read(result, 0, result.Length);
                txtResult = Encoding.UTF8.GetString(result);
                txtInput.Close();
                // Everything after end}, including the fill bytes, is cut off, and then the start
                // and end markers are removed, leaving the three comma-separated fields.
                txtResult = txtResult.Substring(0, txtResult.IndexOf("end}") + 4);
                txtResult = txtResult.Replace("{start ", "").Replace(" end}", "");
            }
            catch
            {
                InfoArgs e = new InfoArgs(filepath + "打开文件失败，可能是因为文件被占用或权限问题。");
                this.OnLogEvent(e);
                InfoArgs e1 = new InfoArgs(filepath);
                this.OnInfoEvent(e1);
                return;
            }

                // Example: userpwd:abc123,fileType:txt,filename:a,b splits into four parts. Part 0
                // gives the check value abc123, part 1 gives the extension .txt, and parts 2
                // onward are rejoined with commas into the name a,b.
                String[] headerFields = txtResult.Split(new Char[] { ',' });
                string strPwd = headerFields[0].Replace("userpwd:", "");

                // A wrong password stops the method before any output file is created.
                if (!IsPwdCorrect(pwd, strPwd))
                {
                    InfoArgs e = new InfoArgs(filepath + "密码错误。文件没有解密。");
                    this.OnLogEvent(e);
                    InfoArgs e1 = new InfoArgs(filepath);
                    this.OnInfoEvent(e1);
                    return;
                }

            

            FileStream fin = null;
            FileStream fout = null;

            //读操作
            BufferedStream bis = null;
            //写操作
            BufferedStream bos = null;

            string tempFilepath = Path.GetFullPath(filepath);
            string path = tempFilepath.Substring(0, tempFilepath.LastIndexOf(Path.DirectorySeparatorChar));//文件所在目录
            string filePathNoExtension = tempFilepath.Substring(0, tempFilepath.Length - Path.GetExtension(tempFilepath).Length);//文件的路径不包含后缀名
            string encFilename = filePathNoExtension.Remove(0, tempFilepath.LastIndexOf(Path.DirectorySeparatorChar) + 1);//加密后文件的名字

            // An empty fileType: means the original file had no extension, so no dot is added.
            string extension = (headerFields[1].Equals("fileType:") ? "" : ".") + headerFields[1].Replace("fileType:", "");//原始文件的类型，没有后缀名时为空

            string filename = String.Join(",", headerFields, 2, headerFields.Length - 2).Replace("filename:", "");//原始文件名字，名字中可以有逗号

            try
            {
                fin = new FileStream(tempFilepath, FileMode.Open);//创建文件输入流

                // The placeholder marks a file whose name was not stored, so the .enc file's own
                // base name is reused.
                if (filename.Equals("yzhyzhhaha"))
                {
                    filename = encFilename;
                }
                //创建解密后的文件，只允许写在加密文件所在的目录中，不覆盖加密文件本身
                string outPath = Path.GetFullPath(path + Path.DirectorySeparatorChar + filename + extension);
                string outDir = Path.GetDirectoryName(outPath);
                string baseDir = Path.GetFullPath(path + Path.DirectorySeparatorChar);
                // Because the name comes from the header, the resolved output path is accepted
                // only if it lies directly in the encrypted file's directory and is not that file
                // itself. A name such as ..\x resolves elsewhere and goes to the failure branch;
                // the directory comparison ignores case.
                if (outDir == null || !string.Equals(outDir.TrimEnd(Path.DirectorySeparatorChar), baseDir.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase) || outPath.Equals(tempFilepath))
                {
                    throw new IOException();
                }
                fout = new FileStream(outPath, FileMode.Create);
            }
            catch
            {
                // Any stream that was already opened is disposed after both events are raised.
                InfoArgs e = new InfoArgs(tempFilepath + "打开文件失败，可能是因为文件被占用或权限问题。");
                this.OnLogEvent(e);
                InfoArgs e1 = new InfoArgs(filepath);
                this.OnInfoEvent(e1);
                if (fin != null)
                {
                    fin.Dispose();
                }

                if (fout != null)
                {
                    fout.Dispose();
                }

                return;
            }

            bis = new BufferedStream(fin);
            bos = new BufferedStream(fout);

            //跳过256字节的文件头
            fin.Seek(0x100, SeekOrigin.Begin);

            Int32 bufferSize = 512000;
            Byte[] buffer = new Byte[bufferSize];
            Int32 count;

            SymmetricAlgorithm decryptor = GetDeCryptor();

            while ((count = bis.Read(buffer, 0, bufferSize)) > 0)
            {
                // Padding is off while unread data remains, and PKCS7 is used for the chunk that
                // reaches the end of the file; it is set before CreateDecryptor so that each new
                // transform picks up the setting.
                decryptor.Padding = bis.Position < bis.Length ? PaddingMode.None : PaddingMode.PKCS7;//只有最后一块在加密时被padding
                if (count < bufferSize)
                {
                    MemoryStream memoryStream = new MemoryStream();
                    CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor.CreateDecryptor(), CryptoStreamMode.Write);
                    Byte[] smallbuffer = new Byte[count];
                    Array.Copy(buffer, smallbuffer, count);
                    cryptoStream.Write(smallbuffer, 0, smallbuffer.Length);
                    cryptoStream.FlushFinalBlock();
                    Byte[] decryptedBytes = memoryStream.ToArray();
                    bos.Write(decryptedBytes, 0, decryptedBytes.Length);
                    cryptoStream.Close();
                    memoryStream.Close();
                }
                else
                {
                    MemoryStream memoryStream = new MemoryStream();
                    CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor.CreateDecryptor(), CryptoStreamMode.Write);
                    cryptoStream.Write(buffer, 0, buffer.Length);
                    cryptoStream.FlushFinalBlock();
                    Byte[] decryptedBytes = memoryStream.ToArray();
                    cryptoStream.Close();
                    memoryStream.Close();
                    bos.Write(decryptedBytes, 0, decryptedBytes.Length);
                }

                bos.Flush();


            }//while

            // As in Encrypt, closing the buffered streams also closes the file streams.
            bis.Close();//关闭输入流
            bos.Close();//关闭输出流

            fin.Close();
            fout.Close();

            InfoArgs info = new InfoArgs(filepath);
            this.OnInfoEvent(info);

            // This removes the .enc input, not the recreated output file.
            if (afterDelete)
            {
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(filepath,
        UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            }
        }

        /// <summary>
        /// 状态改变时激发方法
        /// </summary>
        /// <param name="e">事件参数</param>
        public void OnInfoEvent(InfoArgs e)
        {
            // With no subscriber this does nothing; otherwise handlers run synchronously with this
            // cryptor as sender.
            if (InfoEventHander != null)
            {
                InfoEventHander(this, e);
            }
        }

        /// <summary>
        /// 状态改变时激发方法
        /// </summary>
        /// <param name="e">事件参数</param>
        public void OnLogEvent(InfoArgs e)
        {
            // Carries the failure messages built in Encrypt and Decrypt, and is skipped when no
            // handler is attached.
            if (LogEventHander != null)
            {
                LogEventHander(this, e);
            }
        }
    }//class
}//namespace
