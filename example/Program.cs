/*
 * Builds a FileCryptor from the command line, prints its events to the console, then encrypts or
 * decrypts one file or every file under a folder. The options "delete" and "name" may come in any
 * order after the first four arguments.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using 加密大宝包.BLL;

namespace 加密大宝包.Example
{
    /// <summary>
    /// 用加密库加密或解密一个文件或一个文件夹的示例程序
    /// </summary>
    public class Program
    {
        private const string Usage = "usage: Example.exe enc|dec rc4|rc6 PASSWORD FILE-OR-FOLDER [delete] [name]";

        public static int Main(String[] args)
        {
            // Mode, algorithm, password and path are all required. Any mode other than enc or dec
            // stops here, so the else branch in Run only ever sees dec.
            if (args.Length < 4 || (args[0] != "enc" && args[0] != "dec"))
            {
                Console.WriteLine(Usage);
                return 1;
            }

            Boolean afterDelete = args.Skip(4).Contains("delete");
            FileCryptor cryptor = FactoryFileCrytor.Get(afterDelete, args[1], args[2], null);
            // The factory gives null for an algorithm it does not know, such as aes, so a bad
            // second argument also ends with the usage text.
            if (cryptor == null)
            {
                Console.WriteLine(Usage);
                return 1;
            }
            cryptor.EncryptName = args.Skip(4).Contains("name");
            cryptor.LogEventHander += (sender, e) => Console.WriteLine(e.infoText);
            cryptor.InfoEventHander += (sender, e) => Console.WriteLine("done: " + e.infoText);

            string path = Path.GetFullPath(args[3]);
            if (!Directory.Exists(path))
            {
                Run(cryptor, args[0], path);
                return 0;
            }

            ArrayList files = new GetFileByFolder().GetAllFileName(path);
            foreach (string file in files)
            {
                // In dec mode only .enc files are passed on, so plain files that share the folder
                // are left alone.
                if (args[0] == "enc" || file.EndsWith(".enc"))
                {
                    Run(cryptor, args[0], file);
                }
            }
            return 0;
        }

        /// <summary>
        /// 加密或解密一个文件
        /// </summary>
        private static void Run(FileCryptor cryptor, string mode, string file)
        {
            if (mode == "enc")
            {
                cryptor.Encrypt(file);
            }
            else
            {
                cryptor.Decrypt(file);
            }
        }
    }
}
