using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace TelteRo.ZipManager
{
    /// <summary>
    /// Static helpers that pack a file or a whole folder tree into a zip, and extract a zip into a
    /// folder.
    /// </summary>
    public class ZipUtility
    {

        /// <summary>
        /// 壓縮檔案
        /// </summary>
        /// <param name="sSrcFile">要被壓縮的檔案</param>
        /// <param name="sZipFile">壓縮後要存取的檔名</param>
        public static void ZipFile(string sSrcFile, string sZipFile)
        {
            try
            {
                using ZipOutputStream zip = new ZipOutputStream(File.Create(sZipFile));
                zip.SetLevel(6);
                // The source path as given becomes the entry name, including any folder parts in
                // it.
                ZipEntry(zip, sSrcFile);
                // Finish writes the central directory. Without it the archive cannot be listed or
                // extracted.
                zip.Finish();
                zip.Close();
            }
            catch (Exception ex)
            {
                //過程中發生 Exception
                throw ex;
            }
        }

        /// <summary>
        /// 解壓縮檔案
        /// </summary>
        /// <param name="sZipFile">被壓縮的檔案名稱</param>
        /// <param name="sDirectory">解壓縮後檔案存取位置</param>
        public static void UnZipFile(string sZipFile, string sDirectory)
        {
            try
            {
                using ZipInputStream s = new ZipInputStream(File.OpenRead(sZipFile));
                ZipEntry theEntry;
                string baseFullPath = Path.GetFullPath(sDirectory);
                // The trailing separator stops a sibling folder from passing the prefix check:
                // with base "C:\out\", the path "C:\out2\a.txt" is rejected, though it would match
                // "C:\out".
                if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseFullPath += Path.DirectorySeparatorChar;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    string fullPath = sDirectory + Path.DirectorySeparatorChar + theEntry.Name;
                    // GetFullPath resolves ".." in the entry name, so an entry such as "..\x.txt"
                    // fails here and nothing is written for it. Entries already extracted stay on
                    // disk.
                    if (!Path.GetFullPath(fullPath).StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
                        throw new IOException("Zip entry '" + theEntry.Name + "' is outside the output directory");
                    UnZipEntry(s, theEntry, fullPath);
                }
                s.Close();
            }
            catch (Exception ex)
            {
                //過程中發生 Exception
                throw ex;
            }
        }

        /// <summary>
        /// 壓縮方法
        /// </summary>
        public static void ZipDirectory(string directory, string zipfile)
        {
            // Depending on the directory this could be very large and would require more attention
            // in a commercial package.
            if (zipfile == null || zipfile.Equals(String.Empty))
                throw new ArgumentException("The zip file name is bogus");

            if (directory == null || directory.Equals(String.Empty))
                throw new ArgumentException("Directory path must be a non-empty string");

            try
            {
                // 建立一個ZipOutputStream
                using ZipOutputStream zip = new ZipOutputStream(File.Create(zipfile));
                zip.SetLevel(6);
                // Recursively iterate through the directory passed in adding files as we go
                ZipDirectory(zip, directory, directory);
                zip.Finish();
                zip.Close();
            }
            catch (Exception ex)
            {
                // .... boink! Something bad happened ...
                throw ex;
            }
        }

        /// <summary>
        /// Same extraction rules as UnZipFile, with both arguments required to be non-empty first.
        /// </summary>
        public static void UnZipFileTo(string zipfile, string outputDirectory)
        {
            // Depending on the directory this could be very large and would require more attention
            // in a commercial package.
            if (zipfile == null || zipfile.Equals(String.Empty))
                throw new ArgumentException("The zip file name is bogus");

            if (outputDirectory == null || outputDirectory.Equals(String.Empty))
                throw new ArgumentException("Directory path must be a non-empty string");

            try
            {
                using ZipInputStream s = new ZipInputStream(File.OpenRead(zipfile));

                ZipEntry theEntry;

                string baseFullPath = Path.GetFullPath(outputDirectory);
                if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseFullPath += Path.DirectorySeparatorChar;

                while ((theEntry = s.GetNextEntry()) != null)
                {
                    string fullPath = outputDirectory + Path.DirectorySeparatorChar + theEntry.Name;
                    string resolvedPath = Path.GetFullPath(fullPath);
                    if (!resolvedPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
                        throw new IOException("Zip entry '" + theEntry.Name + "' is outside the output directory");
                    // fullPath resolves to resolvedPath, which was checked above.
                    UnZipEntry(s, theEntry, fullPath);
                }
                s.Close();
            }
            catch (Exception ex)
            {
                // .... boink! Something bad happened ...
                throw ex;
            }
        }

        #region 私有方法

        // 透過遞迴呼叫來取得目錄下的所有檔案
        private static void ZipDirectory(ZipOutputStream zip, string dir, string parent)
        {
            // 檔案
            foreach (string file in Directory.GetFiles(dir))
            {
                // on with the entry name
                string entryName = file.Substring(parent.Length);
                // put the zip entry in.
                ZipEntry(zip, file, entryName);
            }

            // directories....
            foreach (string directory in Directory.GetDirectories(dir))
            {
                // Walk the directory - recurse down to do all the entries
                ZipDirectory(zip, directory, parent);
            }
        }

        private static void ZipEntry(ZipOutputStream zip, string filename)
        {
            ZipEntry(zip, filename, filename);
        }

        // 壓縮檔案
        private static void ZipEntry(ZipOutputStream zip, string filename, string entryName)
        {
            // 計算 crc 值
            ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();

            // open filename
            FileStream fs = File.OpenRead(filename);
            
            // The whole file is held in memory, so the file size is bounded by the maximum byte
            // array length.
            byte[] data = new byte[fs.Length];
            fs.Read(data, 0, data.Length);
            

            // Now make the Zip entry
            ZipEntry ze = new ZipEntry(entryName);

            ze.DateTime = DateTime.Now;
            // Size and Crc are set before PutNextEntry so the local header carries them. Data is
            // written only after the header.
            ze.Size = fs.Length;
            
            // 關閉檔案
            fs.Close();

            crc.Reset();
            crc.Update(data);
            ze.Crc = crc.Value;
            
            zip.PutNextEntry(ze);            
            zip.Write(data, 0, data.Length);
        }

        // 解壓縮檔案       
        private static void UnZipEntry(ZipInputStream zip, ZipEntry entry, string path)
        {
            //從全檔名中取得路徑 (不含檔名)
            string pathFolder = Path.GetDirectoryName(path);

            //從全檔名中取得檔名
            string filename = Path.GetFileName(entry.Name);

            //建立要儲存解壓縮檔案的資料夾
            Directory.CreateDirectory(pathFolder);

            // The compressed file passed in is a directory - its folder was created above, so return.
            if (filename.Equals(String.Empty))
            {
                // Directory entries end in '/', so GetFileName returns empty and only the folder
                // is created.
                return;
            }

            // Unzip file in buffered chunks. This is just as fast as unpacking
            // to a buffer the full size of the file, but does not waste memory.
            using FileStream streamWriter = File.Create(path);

            int size = -1;
            byte[] data = new byte[2048];

            while (true)
            {
                // Read returns 0 at the end of the current entry, not the end of the archive. The
                // next GetNextEntry moves on.
                size = zip.Read(data, 0, data.Length);

                if (size > 0)
                    streamWriter.Write(data, 0, size);
                else
                    break;
            }

            streamWriter.Close();
        }

        #endregion

    }
}
