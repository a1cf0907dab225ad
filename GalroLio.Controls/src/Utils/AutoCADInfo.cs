/*
 * Describes one installed AutoCAD by its registry version key and the path to its acad.exe, and
 * finds all such installs by scanning the local machine registry. GetInstalledAutoCADVersions
 * walks the AutoCAD key under both the native and WOW6432Node trees. It builds one instance for
 * each install subkey that has a non-empty AcadLocation value. Each constructor call fixes a
 * display name at once, taken from the version table or else from the install folder name, and
 * ToString returns that name.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Security.AccessControl;

namespace GalroLio.Controls.Utils
{
    public class AutoCADInfo
    {
        public AutoCADInfo(string version, string installPath)
        {
            Version = version;
            InstallPath = installPath;
            // Must run after Version and InstallPath are set, because GetMainVersion reads both.
            ReadableVersion = GetMainVersion();
        }

        public string Version { get; }
        public string InstallPath { get; }

        public override string ToString() => ReadableVersion;

        public string ReadableVersion { get; private set; }

        /// <summary>
        /// Looks up the registry version key first. When the key is unknown, it takes the name of
        /// the folder holding acad.exe: an install under a folder named "AutoCAD 2025" gives
        /// "AutoCAD 2025", while any other folder name falls back to the raw key such as "R25.0".
        /// </summary>
        private string GetMainVersion()
        {
            if (autoCADVersions.TryGetValue(Version, out string readableName))
            {
                return readableName;
            }

            var directoryName = new System.IO.DirectoryInfo(
                System.IO.Path.GetDirectoryName(InstallPath)).Name;
            return directoryName.StartsWith("AutoCAD ") ? directoryName : Version;
        }

        /// <summary>
        /// Keyed by the exact registry subkey name with the default case-sensitive comparer, so a
        /// key spelled any other way misses and falls through to the folder-name rule.
        /// </summary>
        private static readonly Dictionary<string, string> autoCADVersions = new Dictionary<string, string>{
                        { "R15.0", "AutoCAD 2000" },
                        { "R15.1", "AutoCAD 2000i" },
                        { "R15.2", "AutoCAD 2002" },
                        { "R16.0", "AutoCAD 2004" },
                        { "R16.1", "AutoCAD 2005" },
                        { "R16.2", "AutoCAD 2006" },
                        { "R17.0", "AutoCAD 2007" },
                        { "R17.1", "AutoCAD 2008" },
                        { "R17.2", "AutoCAD 2009" },
                        { "R18.0", "AutoCAD 2010" },
                        { "R18.1", "AutoCAD 2011" },
                        { "R18.2", "AutoCAD 2012" },
                        { "R19.0", "AutoCAD 2013" },
                        { "R19.1", "AutoCAD 2014" },
                        { "R20.0", "AutoCAD 2015" },
                        { "R20.1", "AutoCAD 2016" },
                        { "R21.0", "AutoCAD 2017" },
                        { "R22.0", "AutoCAD 2018" },
                        { "R23.0", "AutoCAD 2019" },
                        { "R23.1", "AutoCAD 2020" },
                        { "R24.0", "AutoCAD 2021" },
                        { "R24.1", "AutoCAD 2022" },
                        { "R24.2", "AutoCAD 2023" },
                        { "R24.3", "AutoCAD 2024" },
                    };

        public static List<AutoCADInfo> GetInstalledAutoCADVersions()
        {
            var installedAutoCADVersions = new List<AutoCADInfo>();
            
            // The second path is the 32-bit registry view on 64-bit Windows, so installs of either
            // bitness are found. Results from the first path come first in the list.
            var basePaths = new List<string>
            {
                @"SOFTWARE\Autodesk\AutoCAD",  
                @"SOFTWARE\WOW6432Node\Autodesk\AutoCAD" 
            };

            // Loop over each path
            foreach (var basePath in basePaths)
            {
                // 访问CAD版本相关注册表树
                using (var autoCADKey = Registry.LocalMachine.OpenSubKey(basePath))
                {
                    if (autoCADKey == null) continue;

                    foreach (var versionKeyName in autoCADKey.GetSubKeyNames())
                    {
                        using (var versionKey = autoCADKey.OpenSubKey(versionKeyName))
                        {
                            if (versionKey == null) continue;

                            foreach (var installKeyName in versionKey.GetSubKeyNames())
                            {
                                using (var installKey = versionKey.OpenSubKey(installKeyName))
                                {
                                    if (installKey == null) continue;

                                    var installPath = (string)installKey.GetValue("AcadLocation"); //获取安装路径
                                    if (string.IsNullOrEmpty(installPath)) continue;

                                    // The version subkey name, not the install subkey name,
                                    // becomes Version. An install listed under both trees is added
                                    // twice, since nothing removes duplicates.
                                    installedAutoCADVersions.Add(
                                        new AutoCADInfo(
                                            versionKeyName, System.IO.Path.Combine(installPath, "acad.exe")));
                                }
                            }
                        }
                    }
                }
            }

            return installedAutoCADVersions;
        }
    }
}
