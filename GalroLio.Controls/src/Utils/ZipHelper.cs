using System.IO;
using System.IO.Compression;
using System.Linq;
using System;

namespace GalroLio.Controls.Utils
{
    internal static class ZipHelper
    {
        /// <summary>
        /// 把压缩包解压到某个目录，默认包含跟目录
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="extractPath"> 外部文件夹</param>
        /// <returns>压缩包内部结构的跟目录</returns>
        public static string ExtractZipFile(string zipFilePath, string extractPath)
        {
            if (!Directory.Exists(extractPath))
            {
                Directory.CreateDirectory(extractPath);
            }

            using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
            {
                if (archive.Entries.Count ==0)
                {
                    throw new Exception("当前压缩包内没有文件！");
                }
                // A directory entry (empty Name, zero length) that prefixes every FullName means
                // the archive already has one root folder, so it is kept as is. Otherwise the
                // files go into a subfolder named after the zip, e.g. parts.zip gives
                // extractPath\parts.
                var item =
                    archive.Entries.FirstOrDefault(e => string.IsNullOrEmpty(e.Name) && e.Length == 0);
                if (item==null || !archive.Entries.All(e => e.FullName.StartsWith(item.FullName)))
                {
                    extractPath = Path.Combine(extractPath, Path.GetFileNameWithoutExtension(zipFilePath));
                }

                // 再次解压到同一目录（如同一模型插入两次）时，已有的文件保留
                var root = Path.GetFullPath(extractPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Only file entries are extracted. Their folders are created from each file's
                // path.
                foreach (var entry in archive.Entries.Where(e => !string.IsNullOrEmpty(e.Name)))
                {
                    var file = Path.GetFullPath(Path.Combine(extractPath, entry.FullName));
                    // An entry that resolves outside root (e.g. "..\x") throws. The trailing
                    // separator on root stops "C:\out2" from matching "C:\out".
                    if (!file.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception("压缩包内的文件不在解压目录中：" + entry.FullName);
                    }
                    if (File.Exists(file)) continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    entry.ExtractToFile(file);
                }
                archive.Dispose();
            }

            // This is extractPath, plus the zip-named subfolder when one was added.
            return extractPath;
        }
    }
}
