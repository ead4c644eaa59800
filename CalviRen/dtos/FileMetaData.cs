/*
 * Transfer types for file syncing. FileMetaData describes one file by its relative name and UTC
 * timestamps and can build that list from a local folder. FileSyncData carries the files a sync
 * should download and those it should delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CalviRen.dtos
{
    public class FileMetaData
    {
        public string Name { get; set; }
        public DateTime LastModified { get; set; }
        public DateTime CreatedOn { get; set; }

        public string SignedUrl { get; set; }

        /// <summary>
        /// Scans the folder and all subfolders and keeps files whose extension matches one in
        /// extensions, ignoring case; entries need the leading dot. Each file is named from the
        /// scanned folder's own name onward. Returns null, not an empty array, when the folder is
        /// missing.
        /// </summary>
        public static FileMetaData[] GetFileMetaDataOfDirectory(string directoryPath, string[] extensions)
        {
            List<FileMetaData> metaDataList = new List<FileMetaData>();

            if (!Directory.Exists(directoryPath)) return null;

            string[] files = Directory.GetFiles(directoryPath, "*.*", SearchOption.AllDirectories);

            foreach (string filePath in files)
            {
                string fileExtension = Path.GetExtension(filePath).ToLower();
                if (Array.Exists(extensions, ext => ext.ToLower() == fileExtension))
                {
                    FileInfo fileInfo = new FileInfo(filePath);
                    // For example, directoryPath C:\data\GARSATRO and file
                    // C:\data\GARSATRO\sub\a.rfa give the Name GARSATRO\sub\a.rfa, cut at the
                    // first place the folder name appears in the full path.
                    string name = RemoveFrontSubstring(filePath, GetLastDirectory(directoryPath));
                    metaDataList.Add(new FileMetaData
                    {
                        Name = name,
                        CreatedOn = fileInfo.CreationTimeUtc,
                        LastModified = fileInfo.LastWriteTimeUtc,
                    });
                }
            }

            return metaDataList.ToArray();
        }

        private static string GetLastDirectory(string path)
        {
            // The appended separator makes GetDirectoryName return the folder itself, so
            // C:\data\GARSATRO and C:\data\GARSATRO\ both yield GARSATRO.
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                path += Path.DirectorySeparatorChar;

            return Path.GetFileName(Path.GetDirectoryName(path));
        }

        private static string RemoveFrontSubstring(string input, string substring)
        {
            int index = input.IndexOf(substring);
            if (index != -1) 
                return input.Substring(index);

            return input;
        }
    }

    public class FileSyncData
    {
        // Names of the files to download from the cloud
        public FileMetaData[] FilesToDownload { get; set; }

        // Names of the files to delete, as they no longer exist at the cloud
        public FileMetaData[] DeletedFiles { get; set; }
    }
}
