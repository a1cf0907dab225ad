/*
 * Persists parameter objects as JSON files under a GalroLio folder in the user's roaming AppData.
 * There is one file per concrete type, so a caller and an AutoCAD command can hand data back and
 * forth. Save writes the runtime type, and reads load a fresh instance of the requested type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;

namespace GalroLio.CADUtils.Exchange
{
    // 插件与AutoCAD之间交换的参数，保存在 %AppData%\GalroLio 下，AutoCAD 命令读取后写回错误信息
    public abstract class Parameter
    {
        public List<string> Errors { get; set; } = new List<string>();

        public void Save()
        {
            var file = GetFilePath(GetType());
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var stream = File.Create(file))
            {
                // Serialized by runtime type, so a subclass is written under its own name with all
                // its properties.
                GetSerializer(GetType()).WriteObject(stream, this);
            }
        }

        public static T Read<T>() where T : Parameter => (T)Read(typeof(T));

        internal static object Read(Type type)
        {
            var file = GetFilePath(type);
            if (!File.Exists(file))
                throw new FileNotFoundException("未找到参数文件：" + file);
            using (var stream = File.OpenRead(file))
            {
                return GetSerializer(type).ReadObject(stream);
            }
        }

        /// <summary>
        /// Example: SimpleBendParameter maps to GalroLio\SimpleBendParameter.json.
        /// </summary>
        private static string GetFilePath(Type type) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalroLio", type.Name + ".json");

        /// <summary>
        /// Writes dictionaries as plain JSON objects rather than key/value arrays.
        /// </summary>
        private static DataContractJsonSerializer GetSerializer(Type type) => new DataContractJsonSerializer(type, new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
    }

    public static class ParameterExtensions
    {
        /// <summary>
        /// Returns a newly read object; the instance only supplies its runtime type and is not
        /// updated.
        /// </summary>
        public static T ReadParam<T>(this T parameter) where T : Parameter => (T)Parameter.Read(parameter.GetType());
    }
}
