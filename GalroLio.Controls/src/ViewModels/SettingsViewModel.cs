/*
 * Holds the user's settings as observable properties and stores them as indented JSON in one
 * per-user file. Save serializes the whole object through ToJson and writes it, creating the
 * folder first. Load reads that file, if it exists, and passes the text to Restore. Restore walks
 * the public properties by reflection and overwrites only the writable ones whose name appears at
 * the JSON root. Keys missing from the file therefore leave the current values, including the
 * field defaults, unchanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;

namespace GalroLio.Controls.ViewModels
{
    /// <summary>
    /// 设置，保存在 %AppData%/GalroLio/Settings.json
    /// </summary>
    public sealed partial class SettingsViewModel : ObservableObject
    {
        /// <summary>
        /// Computed again on each access; Load and Save both read it, so they point at the same
        /// file.
        /// </summary>
        internal static string FileLocation => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalroLio", "Settings.json");

        /// <summary>
        /// The toolkit generates a public property from each field, such as BendFile from
        /// _bendFile; those generated names are the JSON keys that ToJson writes and Restore
        /// matches.
        /// </summary>
        [ObservableProperty] private string? _bendFile;
        [ObservableProperty] private bool _useBendFile = true;
        [ObservableProperty] private bool _use90;
        [ObservableProperty] private double _ratio;
        [ObservableProperty] private bool _useKFactorHem = true;
        [ObservableProperty] private bool _useBendAllowance;
        [ObservableProperty] private double _ratioHem1;
        [ObservableProperty] private double _ratioHem2;
        [ObservableProperty] private string? _drawingTemplateFile;
        [ObservableProperty] private string? _assemblyDrawingTemplateFile;
        [ObservableProperty] private string? _topAssemblyDrawingTemplateFile;
        [ObservableProperty] private DrawingAngleType _selectedDrawingAngleType;
        [ObservableProperty] private FlangeDrawingBendLineOptions _flangeDrawingBendLineOptions = FlangeDrawingBendLineOptions.BendLine;
        [ObservableProperty] private FlangeDrawingHoleOptions _flangeDrawingHoleOptions = FlangeDrawingHoleOptions.FixedDiameter;
        [ObservableProperty] private FlangeDrawingOutLineOptions _flangeDrawingOutLineOptions = FlangeDrawingOutLineOptions.OutLine;
        [ObservableProperty] private double _cornerReliefFixedDiameter = 2;
        [ObservableProperty] private double _cornerReliefThicknessRatio = 1;
        [ObservableProperty] private bool _isRefreshUnfoldSize = true;
        /// <summary>
        /// Restore replaces the whole collection with a newly deserialized instance, and the
        /// generated setter raises a change notification for bindings.
        /// </summary>
        [ObservableProperty] private ObservableCollection<PersonInfo> _personInfos = new ObservableCollection<PersonInfo>();

        /// <summary>
        /// 读取保存的设置，文件中没有的项保持当前值
        /// </summary>
        public void Load()
        {
            if (File.Exists(FileLocation))
            {
                Restore(File.ReadAllText(FileLocation));
            }
        }

        /// <summary>
        /// 当前设置的 JSON（保存时写入文件的内容）
        /// </summary>
        public string ToJson() => JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });

        /// <summary>
        /// 取回 JSON 中的设置，其中没有的项保持当前值
        /// </summary>
        public void Restore(string settings)
        {
            // Malformed JSON throws here, before any property is changed; using disposes the
            // parsed document.
            using var json = JsonDocument.Parse(settings);
            foreach (var property in GetType().GetProperties())
            {
                // Read-only properties are skipped, and TryGetProperty matches names exactly, so
                // case differences in the file are ignored.
                if (property.CanWrite && json.RootElement.TryGetProperty(property.Name, out var value))
                {
                    // Each value is deserialized into the property's declared type; a value that
                    // does not fit throws partway through, after earlier properties were already
                    // set.
                    property.SetValue(this, JsonSerializer.Deserialize(value.GetRawText(), property.PropertyType));
                }
            }
        }

        public void Save()
        {
            // Creates the GalroLio folder on first save and does nothing if it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(FileLocation)!);
            File.WriteAllText(FileLocation, ToJson());
        }
    }

    /// <summary>
    /// 人员信息，写入装配体属性（如 设计=张三）
    /// </summary>
    public sealed class PersonInfo
    {
        /// <summary>
        /// Per the summary, Type is used as the property key and Value as its text.
        /// </summary>
        public string? Type { get; set; }
        public string? Value { get; set; }
    }
}
