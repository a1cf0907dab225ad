/*
 * Picks a writable output path, and wraps a path for merge lists. CheckIsOverwrite keeps the path
 * when the file is absent or can be opened exclusively; otherwise it tries numbered names until
 * one passes.
 */
using System.IO;

namespace GalroLio.Sw.Utils
{
    public static class FilePathHelper
    {
        /// <summary>文件已存在且无法覆盖（被占用）时，返回不冲突的新文件名，如 名称(1).xlsx</summary>
        public static string CheckIsOverwrite(string path)
        {
            var result = path;
            for (var i = 1; !CanWrite(result); i++)
            {
                // Each candidate is built from the original name, giving Box.pdf, Box(1).pdf,
                // Box(2).pdf rather than Box(1)(2).pdf.
                result = Path.Combine(Path.GetDirectoryName(path), $"{Path.GetFileNameWithoutExtension(path)}({i}){Path.GetExtension(path)}");
            }
            return result;
        }

        private static bool CanWrite(string path)
        {
            if (!File.Exists(path))
                return true;
            try
            {
                // An exclusive read-write open tests for locks, and the handle is closed right
                // away.
                using (File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    return true;
            }
            catch (System.Exception ex) when (ex is IOException || ex is System.UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    public class MergeItem
    {
        public MergeItem(string filePathName)
        {
            FilePathName = filePathName;
        }

        public string FilePathName { get; }

        public string FileName => Path.GetFileName(FilePathName);
    }
}
