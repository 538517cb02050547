/*
 * Tests FileSystemHelper and the MD5 checksum generators. Each test gets a fresh temporary folder
 * holding a.txt with two CRLF-separated lines, b.log and sub/c.txt, and Dispose deletes that
 * folder with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Drarotro.Platform.CoreServices100.Cryptography;
using Drarotro.Platform.CoreServices100.Exceptions;
using Drarotro.Platform.CoreServices100.FileSystem;
using Xunit;

namespace Tests.CoreServices
{
    public class FileSystemAndChecksumTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "fs-" + Guid.NewGuid().ToString("N"));

        public FileSystemAndChecksumTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            File.WriteAllText(Path.Combine(root, "a.txt"), "one\r\ntwo");
            File.WriteAllText(Path.Combine(root, "b.log"), "log");
            File.WriteAllText(Path.Combine(root, "sub", "c.txt"), "child");
        }

        public void Dispose() => Directory.Delete(root, true);

        [Fact]
        public void FileSystemHelper_ReadsWritesListsAndFindsLockedFiles()
        {
            var fs = new FileSystemHelper();
            var file = Path.Combine(root, "a.txt");

            Assert.True(fs.FileExists(file));
            Assert.True(fs.FolderExists(Path.Combine(root, "sub")));
            // ReadHtmlFile drops the line break. ReadTextFileAsHtml ends every line, the last one
            // too, with <br>.
            Assert.Equal("onetwo", fs.ReadHtmlFile(file));
            Assert.Equal("one<br>two<br>", fs.ReadTextFileAsHtml(file));
            Assert.Equal(".txt", fs.GetFileExtension(file));
            // As asserted, ExtractFolderFromFileName gives the file name part, not the folder.
            Assert.Equal("a.txt", fs.ExtractFolderFromFileName(file));

            fs.WriteFile(Path.Combine(root, "w.txt"), "written");
            Assert.Equal("written", File.ReadAllText(Path.Combine(root, "w.txt")));

            // Names are relative to root, and the subfolder's file comes first. There are four:
            // sub/c.txt plus a.txt, b.log and the w.txt just written.
            var names = fs.ExtractInternalFileNames(root).ToList();
            Assert.Equal(Path.Combine("sub", "c.txt"), names[0]);
            Assert.Equal(4, names.Count);

            // missing.txt does not count as locked. a.txt counts as locked only while the
            // FileShare.None stream below holds it.
            var list = new List<string> { "missing.txt", "a.txt" };
            Assert.False(fs.ContainsLockedFiles(root, list));
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.True(fs.FileLocked(file));
                Assert.True(fs.ContainsLockedFiles(root, list));
            }
        }

        [Fact]
        public void Md5_TextFileAndFolderChecksums()
        {
            Assert.Equal("XUFAKrxLKna5cZ2REBfFkg==", new Md5TextChecksumGenerator().Generate("hello"));
            var fileSum = new Md5FileChecksumGenerator().Generate(Path.Combine(root, "b.log"));
            // A file's checksum equals the text checksum of its contents.
            Assert.Equal(Md5TextChecksumGenerator.GenerateStatic("log"), fileSum);

            var folder = new Md5FolderChecksumGenerator();
            // The settings pile up on one generator. Leaving out .log changes the sum, and adding
            // child folders changes it again. With a.txt and sub also excluded no file is left, so
            // the result is empty; Reset brings back the first result.
            var all = folder.Generate(root);
            folder.ExtensionsToExclude = ".log";
            var noLog = folder.Generate(root);
            folder.IncludeChildFolders = true;
            var withChild = folder.Generate(root);
            folder.FilesToExclude = "a.txt";
            folder.FoldersToExclude = Path.Combine(root, "sub");

            Assert.NotEqual(all, noLog);
            Assert.NotEqual(noLog, withChild);
            Assert.Equal(string.Empty, folder.Generate(root));
            folder.Reset();
            Assert.Equal(all, folder.Generate(root));
        }

        [Fact]
        public void Md5_MissingPathsAndNullExclusionsAreRefused()
        {
            var missing = Path.Combine(root, "nope");
            var fileError = Assert.Throws<CoreServicesException>(() => new Md5FileChecksumGenerator().Generate(missing));
            var folderError = Assert.Throws<CoreServicesException>(() => new Md5FolderChecksumGenerator().Generate(missing));

            Assert.Equal("File not found: " + missing, fileError.Message);
            Assert.Equal("Folder not found: " + missing, folderError.Message);
            // A null FoldersToExclude ends in ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new Md5FolderChecksumGenerator { FoldersToExclude = null }.Generate(root));
        }
    }
}
