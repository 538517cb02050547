/*
 * Wraps the .NET file, directory and path APIs in a COM-visible class and adds text reading
 * helpers, a lock probe and a recursive listing of relative file names. ContainsLockedFiles builds
 * on FileExists and FileLocked, and ExtractInternalFileNames recurses through
 * GetAllFoldersInFolder and GetAllFilesInFolder. The checksum generators rely on the existence
 * checks, listings and name helpers. No state is held, so each call stands alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Drarotro.Platform.CoreServices100.Exceptions;
using Drarotro.Platform.CoreServices100.Properties;
using Drarotro.Platform.Helpers;

namespace Drarotro.Platform.CoreServices100.FileSystem
{
    [Guid(Guids.FileSystem)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IFileSystemHelper))]
    [ComVisible(true)]
    public class FileSystemHelper : IFileSystemHelper
    {
        #region IFileSystemHelper Members

        [ComVisible(true)]
        public bool FileExists(string fileName)
        {
            return File.Exists(fileName);
        }

        [ComVisible(true)]
        public bool FolderExists(string folderName)
        {
            return Directory.Exists(folderName);
        }

        [ComVisible(true)]
        public string[] GetAllFilesInFolder(string folderName)
        {
            // Lists only the files directly inside the folder, as paths built from folderName;
            // files in subfolders aren't included.
            return Directory.GetFiles(folderName);
        }

        [ComVisible(true)]
        public string[] GetAllFoldersInFolder(string folderName)
        {
            // Lists the folder's own subfolders one level deep, as paths built from folderName,
            // which the folder checksum compares against its exclusions.
            return Directory.GetDirectories(folderName);
        }

        [ComVisible(true)]
        public string ExtractFolderFromFileName(string fileName)
        {
            // Returns the last path segment, e.g. "docs/report.txt" gives "report.txt", and a path
            // ending in a separator gives an empty string.
            return Path.GetFileName(fileName);
        }

        [ComVisible(true)]
        public string GetFileExtension(string fileName)
        {
            // Keeps the leading dot and only the last extension, e.g. "a.tar.gz" gives ".gz"; a
            // name without a dot gives an empty string.
            return Path.GetExtension(fileName);
        }

        [ComVisible(true)]
        public string ReadHtmlFile(string fileName)
        {
            // Line breaks are dropped, so lines "a" and "b" come back as "ab".
            var sb = new StringBuilder();

            string nextLine;
            //Open the File
            using var sr = new StreamReader(fileName);
            //Read each Line
            while ((nextLine = sr.ReadLine()) != null)
            {
                //Append to sb
                sb.Append(nextLine);
            }
            //close
            sr.Close();
            //Return the String
            return sb.ToString();
        }

        [ComVisible(true)]
        public string ReadTextFileAsHtml(string fileName)
        {
            // Each line is followed by "<br>", so lines "a" and "b" give "a<br>b<br>"; the line
            // text itself is appended unchanged.
            var sb = new StringBuilder();

            string nextLine;
            //Open the File
            using var sr = new StreamReader(fileName);
            //Read each Line
            while ((nextLine = sr.ReadLine()) != null)
            {
                //Append to sb
                sb.Append(nextLine + "<br>");
            }
            //close
            sr.Close();
            //Return the String
            return sb.ToString();
        }

        /// <summary>
        /// Creates the file or replaces its whole contents, and the writer is closed before
        /// returning, so the text has been flushed when the call ends.
        /// </summary>
        [ComVisible(true)]
        public void WriteFile(string fileName, string contents)
        {
            //Open the File
            using var sr = new StreamWriter(fileName);
            //Write the contents
            sr.Write(contents);
            //close
            sr.Close();
        }

        [ComVisible(true)]
        public bool ContainsLockedFiles(string targetDir, List<string> fileNames)
        {
            // Stops at the first locked file; names that don't exist are skipped, and an empty
            // list gives false.
            foreach (var fileName in fileNames)
            {
                // Path.Combine returns fileName unchanged when it is rooted, so an absolute name
                // ignores targetDir.
                var loc = Path.Combine(targetDir, fileName);
                if (FileExists(loc) && (FileLocked(loc)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Probes by opening with FileShare.None. Any sharing conflict raises IOException and
        /// counts as locked. Other exceptions, such as access denied or a missing file or folder,
        /// propagate.
        /// </summary>
        [ComVisible(true)]
        public bool FileLocked(string fileName)
        {
            try
            {
                // Because the probe denies all sharing, any other open handle, even a read-only
                // one, makes the file count as locked.
                using (var stream = new FileInfo(fileName).Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException ex) when (!(ex is FileNotFoundException || ex is DirectoryNotFoundException))
            {
                StdLoggingHandler.FileTrace("Locked file found, session requires unique session folder");
                StdLoggingHandler.FileTrace(ex);
                return true;
            }
            //file is not locked
            return false;
        }

        [ComVisible(true)]
        public IEnumerable<string> ExtractInternalFileNames(string folderName, string internalPath = "")
        {
            // Runs lazily: nothing is listed until the result is enumerated, so a missing folder
            // throws at that point rather than at the call.
            foreach (var subFolder in GetAllFoldersInFolder(folderName))
            {
                var subDirectoryName = Path.GetFileName(subFolder);
                // Subfolders are walked depth first before this level's files, e.g. a root holding
                // a/x.txt and y.txt yields Path.Combine("a", "x.txt") and then "y.txt".
                foreach (var subFileName in ExtractInternalFileNames(subFolder, Path.Combine(internalPath, subDirectoryName)))
                {
                    yield return subFileName;
                }
            }
            foreach (var subFileName in GetAllFilesInFolder(folderName))
            {
                yield return Path.Combine(internalPath, Path.GetFileName(subFileName));
            }
        }

        #endregion
    }
}
