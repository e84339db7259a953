/*
 * Lists the files under a root folder: GetAllFileName gathers the root and all nested
 * subdirectories into the shared dirs list, then adds the files directly inside each one, so each
 * file appears once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.IO;

namespace 加密大宝包.BLL
{
    public class GetFileByFolder
    {
        public GetFileByFolder()
        {
            dirs = new ArrayList();
        }

        private ArrayList GetFileName(string dirPath)
        {
            ArrayList files = new ArrayList();

            // A missing directory yields an empty list rather than an error.
            if (Directory.Exists(dirPath))
            {
                files.AddRange(Directory.GetFiles(dirPath));
            }

            return files;
        }

        /// <summary>
        /// Cleared and refilled by each GetAllFileName call.
        /// </summary>
        ArrayList dirs;
        private void GetDirs(string dirPath)
        {
            // Depth-first: each subdirectory is added just before its own children, so parents
            // come before their contents.
            if (Directory.GetDirectories(dirPath).Length > 0)
            {
                foreach (string dir in Directory.GetDirectories(dirPath))
                {
                    dirs.Add(dir);
                    GetDirs(dir);
                }
            }
        }

        public ArrayList GetAllFileName(String rootPath)
        {
            dirs.Clear();
            dirs.Add(rootPath);
            GetDirs(rootPath);
            ArrayList files = new ArrayList();
            foreach (Object obj in dirs)
            {
                files.AddRange(GetFileName(obj.ToString()));
            }

            return files;
            
        }
    }
}
