/*
 * Wraps a version remark in a minimal HTML page, writes it to changelog.html under the user's
 * roaming application data folder, and returns that file path for use as a changelog location.
 */
using System;
using System.IO;

namespace GalroLio.Controls.Utils
{
    /// <summary>
    /// 变更日志生成
    /// </summary>
    internal static class ChangelogGenerateUtils
    {
        /// <summary>
        /// 文件位置
        /// </summary>
        internal static string FileLocation => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "GalroLio",
            "changelog.html");

        /// <summary>
        /// 生成变更日志
        /// </summary>
        /// <param name="remark"></param>
        /// <returns></returns>
        public static string GenerateChangelog(this string remark)
        {
            var directory = Path.GetDirectoryName(FileLocation);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // The remark goes into the body as is, so any markup in it renders; each call
            // overwrites the previous file.
            File.WriteAllText(FileLocation, $@"            <!DOCTYPE html>
<html lang=""en"">
<head>
    <meta charset=""UTF-8"">
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
    <title>Document</title>
</head>
<body>
{remark}
</body>
</html>");
            return FileLocation;
        }
    }
}
