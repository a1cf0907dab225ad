/*
 * Describes template files and the folders that hold them, and shows them in a WPF control.
 * SwTemplate maps a file's extension to a template kind. SwTemplateFolder scans one directory for
 * files of a single kind and can list the subfolders that hold any. SwTemplateSelector loads its
 * folder list from ISwTemplatesService, resolved through GalroLioIoc, whenever TemplateType
 * changes, and hands that list to the TabControl in its applied template. TemplateType may change
 * before or after the template is applied, so both the Folders setter and OnApplyTemplate push the
 * list to the tab control.
 */
using GalroLio.Controls;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalroLio.Sw.Controls
{
    public class SwTemplate
    {
        /// <summary>
        /// Derives the kind from the extension and throws NotSupportedException for any path that
        /// is not one of the three template extensions, so a caller scanning unfiltered files
        /// should test GetSwTemplateType first.
        /// </summary>
        public SwTemplate(string pathName)
        {
            PathName = pathName;
            Name = Path.GetFileNameWithoutExtension(pathName);

            var tmpType = GetSwTemplateType(pathName);
            if (tmpType == null)
            {
                throw new NotSupportedException("Not Support Template:" + this.PathName);
            }

            TemplateType = tmpType.Value;
        }

        /// <summary>
        /// Takes the kind as given without checking the extension; SwTemplateFolder uses this once
        /// it has already matched the kind.
        /// </summary>
        public SwTemplate(string pathName, swDocTemplateTypes_e templateType)
        {
            this.PathName = pathName;
            Name = Path.GetFileNameWithoutExtension(pathName);
            TemplateType = templateType;
        }

        public string Name { get; set; }
        public string PathName { get; set; }

        public swDocTemplateTypes_e TemplateType { get; set; }

        /// <summary>
        /// Case-insensitive suffix check: "Base.PRTDOT" gives the part kind, "Base.asmdot" the
        /// assembly kind, and any other ending, such as ".slddrw", gives null. pathName must not be
        /// null, because EndsWith is called on it.
        /// </summary>
        public static swDocTemplateTypes_e? GetSwTemplateType(string pathName)
        {
            swDocTemplateTypes_e? templateType = null;
            if (pathName.EndsWith(".prtdot", StringComparison.OrdinalIgnoreCase))
            {
                templateType = swDocTemplateTypes_e.swDocTemplateTypePART;
            }
            else if (pathName.EndsWith(".asmdot", StringComparison.OrdinalIgnoreCase))
            {
                templateType = swDocTemplateTypes_e.swDocTemplateTypeASSEMBLY;
            }
            else if (pathName.EndsWith(".drwdot", StringComparison.OrdinalIgnoreCase))
            {
                templateType = swDocTemplateTypes_e.swDocTemplateTypeDRAWING;
            }
            return templateType;
        }
    }

    public class SwTemplateFolder
    {
        public SwTemplateFolder(string templatePath, swDocTemplateTypes_e swDocTemplate)
        {
            // The wildcard only narrows the listing, and the kind check below decides which files
            // are kept, so templates of other kinds in the same directory are skipped.
            // Subdirectories are not searched here; GetChildren reaches them one level at a time.
            var files = Directory.GetFiles(templatePath, "*.???dot", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                var matchType = SwTemplate.GetSwTemplateType(file);
                if (matchType.HasValue && matchType == swDocTemplate)
                {
                    Items.Add(new SwTemplate(file, matchType.Value));
                }
            }

            this.TemplatePath = templatePath;
            Name = new DirectoryInfo(this.TemplatePath).Name;
        }

        public List<SwTemplate> Items { get; } = new();

        public string TemplatePath { get; }

        public string Name { get; }

        /// <summary>
        /// Yields lazily, so each immediate subdirectory is scanned only when enumeration reaches
        /// it, and one holding no template of the requested kind is left out. Deeper levels come
        /// from calling GetChildren on the returned folders.
        /// </summary>
        public IEnumerable<SwTemplateFolder> GetChildren(swDocTemplateTypes_e swDocTemplate)
        {
            var dirs = Directory.GetDirectories(this.TemplatePath);
            if (dirs == null)
            {
                yield break;
            }

            foreach (var dir in dirs)
            {
                var folder = new SwTemplateFolder(dir, swDocTemplate);
                if (folder.Items.Any())
                {
                    yield return folder;
                }
            }
        }
    }

    public class SwTemplateSelector : Control
    {
        /// <summary>
        /// Stays null until OnApplyTemplate finds the named part, which is why every use below
        /// checks for null first.
        /// </summary>
        private TabControl _tabControl = default!;

        private List<SwTemplateFolder> _folders;

        public List<SwTemplateFolder> Folders
        {
            get => _folders;
            set
            {
                this._folders = value;
                if (_tabControl != null)
                {
                    _tabControl.ItemsSource = Folders;
                }
            }
        }

        // DependencyProperty for TemplateType
        public static readonly DependencyProperty TemplateTypeProperty =
            DependencyProperty.Register(
                nameof(TemplateType),
                typeof(swDocTemplateTypes_e),
                typeof(SwTemplateSelector),
                new FrameworkPropertyMetadata(swDocTemplateTypes_e.swDocTemplateTypeNONE, TemplateTypePropertyChanged));

        /// <summary>
        /// Computed from TemplateType on every read; any kind other than the three document kinds,
        /// including the default none, gives an empty string.
        /// </summary>
        public string IconPath
        {
            get
            {
                switch (this.TemplateType)
                {
                    case swDocTemplateTypes_e.swDocTemplateTypeASSEMBLY:
                        return "pack://application:,,,/GalroLio.Sw;Component/Assets/Icons/assemblyicon.png";
                    case swDocTemplateTypes_e.swDocTemplateTypeDRAWING:
                        return "pack://application:,,,/GalroLio.Sw;Component/Assets/Icons/drawingicon.png";
                    case swDocTemplateTypes_e.swDocTemplateTypePART:
                        return "pack://application:,,,/GalroLio.Sw;Component/Assets/Icons/particon.png"; 
                }
                return string.Empty;
            }
        }
        
        public swDocTemplateTypes_e TemplateType
        {
            get => (swDocTemplateTypes_e)GetValue(TemplateTypeProperty);
            set => SetValue(TemplateTypeProperty, value);
        }

        public static readonly DependencyProperty SelectedSwTemplateProperty =
            DependencyProperty.Register(
                nameof(SelectedSwTemplate),
                typeof(SwTemplate),
                typeof(SwTemplateSelector),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public SwTemplate SelectedSwTemplate
        {
            get => (SwTemplate)GetValue(SelectedSwTemplateProperty);
            set => SetValue(SelectedSwTemplateProperty, value);
        }

        public static readonly DependencyProperty NewCommandProperty =
            DependencyProperty.Register(
                nameof(NewCommand),
                typeof(ICommand),
                typeof(SwTemplateSelector),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public ICommand NewCommand
        {
            get => (ICommand)GetValue(NewCommandProperty);
            set => SetValue(NewCommandProperty, value);
        }

        /// <summary>
        /// Points the default style key at this type so the theme style for SwTemplateSelector
        /// supplies the control template, which is expected to contain a TabControl named
        /// Part_TabControl.
        /// </summary>
        static SwTemplateSelector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SwTemplateSelector),
                new FrameworkPropertyMetadata(typeof(SwTemplateSelector)));
        }

        /// <summary>
        /// Replaces Folders with the service's list for the new kind, materialized with ToList so
        /// it can be bound and enumerated again. Any other kind, including a return to the none
        /// default, throws NotSupportedException from inside the property change.
        /// </summary>
        private static void TemplateTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not SwTemplateSelector selector)
                return;

            var oldType = (swDocTemplateTypes_e)e.OldValue;
            var newType = (swDocTemplateTypes_e)e.NewValue;

            if (oldType == newType)
                return;

            // Resolved on each change rather than stored, so the container must be able to supply
            // the service by the time TemplateType is first set to a supported kind.
            var templatesService = GalroLioIoc.Default.GetService<ISwTemplatesService>();

            if (newType == swDocTemplateTypes_e.swDocTemplateTypePART)
            {
                selector.Folders = templatesService.GetPartTemplates().ToList();
            }
            else if (newType == swDocTemplateTypes_e.swDocTemplateTypeASSEMBLY)
            {
                selector.Folders = templatesService.GetAssemblyTemplates().ToList();
            }
            else if (newType == swDocTemplateTypes_e.swDocTemplateTypeDRAWING)
            {
                selector.Folders = templatesService.GetDrawingTemplates().ToList();
            }
            else
            {
                throw new NotSupportedException(newType.ToString());
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // With no element of that name in the template, _tabControl stays null and Folders is
            // only stored; an element of that name with a different type fails the cast.
            _tabControl = (TabControl)GetTemplateChild("Part_TabControl");
            if (_tabControl != null)
            {
                _tabControl.ItemsSource = Folders;   // 模板应用前设置 TemplateType 时已得到的目录
            }
        }
    }
}
