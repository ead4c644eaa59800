/*
 * Static helpers for deleting, renaming and copying files, and for copying whole directory trees.
 * Only DeleteFile catches errors, which it logs and swallows; the other methods let file system
 * exceptions reach the caller, and CopyDirectory logs each step through LogHelper.
 */
using System;
using System.IO;
using System.Reflection;
using TalteNex.Basics.logger;

namespace TalteNex.Basics.io
{
    public abstract class FileIO
    {
        public static void DeleteFile(string filePath)
        {
            try
            {
                if (!File.Exists(filePath)) return;
                var fileInfo = new FileInfo(filePath);
                // The read-only flag is cleared first because File.Delete rejects read-only files
                // with an UnauthorizedAccessException.
                if (fileInfo.IsReadOnly)
                    fileInfo.IsReadOnly = false;

                File.Delete(filePath);
            }
            catch (UnauthorizedAccessException e)
            {
                LogHelper.LogError("FileIO", "DeleteFile", "UnauthorizedAccessException: " + e.Message);
            }
            catch (IOException e)
            {
                LogHelper.LogError("FileIO", "DeleteFile", "IOException: " + e.Message);
            }
            catch (Exception e)
            {
                LogHelper.LogError("FileIO", "DeleteFile", "Exception: " + e.Message);
            }
        }
        
        public static void RenameFile(string oldFileName, string newFileName)
        {
            var oldPath = Path.Combine(Path.GetDirectoryName(oldFileName), Path.GetFileName(oldFileName));
            // newFileName is taken as a name without an extension, and the old extension is
            // appended to it. For example, renaming C:\docs\a.pdf to "b" gives C:\docs\b.pdf,
            // while "b.pdf" would give b.pdf.pdf. The file stays in its original folder.
            var newPath = Path.Combine(Path.GetDirectoryName(oldFileName), newFileName) + Path.GetExtension(oldFileName);

            // We remove WriteProtection
            var attributes = File.GetAttributes(oldFileName);
            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                File.SetAttributes(oldFileName, attributes & ~FileAttributes.ReadOnly);
            }
            // File.Move throws if the target name already exists, and the read-only flag removed
            // above is not restored afterwards.
            File.Move(oldPath, newPath);
        }
        
        
        /// <summary>
        /// Copies into newFileDirectory, keeping the source name when newFileName is null. It
        /// overwrites any existing file there and returns the full destination path.
        /// </summary>
        public static string CopyFile(string oldFilePath, string newFileDirectory, string newFileName = null)
        {
            if (newFileName == null) newFileName = Path.GetFileName(oldFilePath);
            var finalPath = Path.Combine(newFileDirectory, newFileName) ?? "";
            File.Copy(oldFilePath, finalPath, true); // `true` will overwrite the file if it exists
            return finalPath;
        }
        
        // Helper method to copy a directory and its contents
        public static void CopyDirectory(string sourceDirectory, string targetDirectory)
        {
            LogHelper.LogInfo("FileIO", MethodBase.GetCurrentMethod().Name, "Source: " + sourceDirectory + " - Target: " + targetDirectory);
            // Check if the source directory exists
            if (!Directory.Exists(sourceDirectory))
            {
                // A missing source is only logged at info level, so callers get no signal that
                // nothing was copied.
                LogHelper.LogInfo("FileIO", MethodBase.GetCurrentMethod().Name, "Source directory does not exist or could not be found: " + sourceDirectory);
                return;
            }

            // If the target directory does not exist, create it
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
                LogHelper.LogInfo("FileIO", MethodBase.GetCurrentMethod().Name, "Directory created: " + targetDirectory);
            }

            // Copy all the files & Replaces any files with the same name
            foreach (var file in Directory.GetFiles(sourceDirectory))
            {
                var destFile = Path.Combine(targetDirectory, Path.GetFileName(file));
                File.Copy(file, destFile, true);
                LogHelper.LogInfo("FileIO", MethodBase.GetCurrentMethod().Name, "File copied: " + destFile);
            }

            // Recursively copy all the subdirectories
            foreach (var subDir in Directory.GetDirectories(sourceDirectory))
            {
                var destDir = Path.Combine(targetDirectory, Path.GetFileName(subDir));
                // The recursion mirrors every subfolder into the target. Files there with the same
                // names are overwritten, and any other files already in the target are left in
                // place.
                CopyDirectory(subDir, destDir);
            }
        }
    }
}
