/*
 * Wraps file system work for the server: listing folders and files, writing an uploaded form file
 * to disk, streaming a file back as a download, zipping a whole directory into memory, extracting
 * an uploaded zip into a directory, and reading or writing an object as JSON. The methods keep no
 * state between calls, so they can be called in any order.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.IO.Compression;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace HMIServer.Helpers
{
    public class FileHelper
    {
        /// <summary>
        /// 顶层目录
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public IEnumerable<(string path, string name)> EnumerateTopDirectories(string dir)
        {
            foreach(var d in Directory.EnumerateDirectories(dir, "", SearchOption.TopDirectoryOnly))
            {
                var name = Path.GetFileName(d);
                yield return (d, name);
            }
        }
        
        /// <summary>
        /// Yields each file directly inside dir as full path, name and name without extension; e.g.
        /// "/p/a.json" gives ("/p/a.json", "a.json", "a").
        /// </summary>
        public IEnumerable<(string filePah, string fileName, string fileNameWithoutExtension)> EnumerateFiles(string dir)
        {
            foreach(var f in Directory.EnumerateFiles(dir))
            {
                var fileName = Path.GetFileName(f);
                var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(f);
                yield return (f, fileName, fileNameWithoutExtension);
            }
        }

        public void OverriteFileContent(IFormFile formFile, string path)
        {
            // FileMode.Create makes the file or truncates an existing one, so the upload replaces
            // all old content.
            using (var fs = new FileStream(path, FileMode.Create))
            {
                using (var reader = formFile.OpenReadStream())
                {
                    reader.CopyTo(fs);
                }
            }
        }

        public FileStreamResult ReadFileStream(string path, string contentType, string fileDownloadName)
        {
            // The stream is left open here; the returned FileStreamResult takes it, and MVC
            // disposes it after sending the body.
            var stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            return new FileStreamResult(stream, contentType)
            {
                FileDownloadName = fileDownloadName
            };
        }

        public MemoryStream DirCompressToMemoryStream(string dir)
        {
            // Number of characters to cut from each full path to make it relative to dir; e.g.
            // "/data/p" (7 chars) gives 8, so "/data/p/a/b.json" becomes the entry "a/b.json".
            var removePathLength = dir.EndsWith(Path.DirectorySeparatorChar) ? dir.Length : dir.Length + 1;
            var memory = new MemoryStream();
            // leaveOpen is true, so disposing the archive writes the zip's central directory
            // without closing memory.
            using (var archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
            {
                foreach (var f in Directory.EnumerateFiles(dir, "", SearchOption.AllDirectories))
                {
                    archive.CreateEntryFromFile(f, f[removePathLength..]);
                }
            }
            // Rewind so the caller reads the zip from its first byte; the caller owns the stream
            // and must dispose it.
            memory.Position = 0;
            return memory;
        }

        public void UnCompress(IFormFile formFile, string dir)
        {
            // Normalize dir and give it a trailing separator, so the prefix test below cannot
            // match a sibling such as "/data/p2" when dir is "/data/p".
            var baseDir = Path.GetFullPath(Path.Combine(dir, "."));
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            using (var archive = new ZipArchive(formFile.OpenReadStream(), ZipArchiveMode.Read))
            {
                foreach (var entry in archive.Entries)
                {
                    // Entry names may use either slash; converting them lets Path.Combine and
                    // GetFullPath resolve them on this platform.
                    var fullName = CorrectPathDirectorySeparatorChar(entry.FullName);
                    var entryFullName = Path.GetFullPath(Path.Combine(baseDir, fullName));
                    // An entry whose resolved path falls outside the target directory is skipped
                    // and nothing is written for it.
                    if (!entryFullName.StartsWith(baseDir, StringComparison.Ordinal))
                    {
                        continue;
                    }
                    // Parent folders are created for every kept entry, directory entries included.
                    Directory.CreateDirectory(Path.GetDirectoryName(entryFullName));
                    // An empty Name marks a directory entry, which has no content to extract.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        continue;
                    }
                    // Existing files at the same path are overwritten.
                    entry.ExtractToFile(entryFullName, true);
                }
            }
        }
        
        public string CorrectPathDirectorySeparatorChar(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Returns new T() when the file is missing or reading or parsing throws; the exception is
        /// only written to the console. A file holding JSON null yields null.
        /// </summary>
        public async Task<T> ReadListFromFile<T>(string path) where T: new()
        {
            var info = new FileInfo(path);
            if (info.Exists)
            {
                try
                {
                    using var stream = info.OpenRead();
                    return await JsonSerializer.DeserializeAsync<T>(stream);
                }
                catch(Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                }
            }
            return new T();
        }

        public async Task SaveToFile<T>(T obj, string path)
        {
            // Missing parent folders are created first so the stream can open.
            var dir = Path.GetDirectoryName(path);
            Directory.CreateDirectory(dir);
            // Creates the file or truncates an existing one before the JSON is written.
            using var stream = new FileStream(path, FileMode.Create);
            await JsonSerializer.SerializeAsync<T>(stream, obj);
        }
    }
}
