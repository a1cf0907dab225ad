/*
 * Template library item implementing IModelDataItem with settable properties. Its library type is
 * fixed to TemplateLibrary. It also carries an Excel file with its vault store name, an enable
 * flag, a creation time, an index, and a list of sheets. Each sheet pairs a file and vault store
 * name with a template path and a flag.
 */
using System;
using System.Collections.Generic;

namespace GalroLio.Client.Models {
    public sealed class SwTemplateModelDataItem : IModelDataItem {
        public string Id { get; set; }
        public string ClassifyId { get; set; }
        public string DisplayName { get; set; }
        public string ModelFileName { get; set; }
        public string ModelVaultStoreName { get; set; }
        public string PreviewFileName { get; set; }
        public string PreviewVaultStoreName { get; set; }
        public string ImageFileName { get; set; }
        public string ImageVaultStoreName { get; set; }
        public string ExcelFileName { get; set; }
        public string ExcelVaultStoreName { get; set; }
        public bool Enabled { get; set; }
        public DateTime CreateTime { get; set; }
        public string Qtip { get; set; }
        public int Idx { get; set; }
        public IReadOnlyList<ModelProperty> Properties { get; set; }
        public IReadOnlyList<ModelDoc> Docs { get; set; }
        public IReadOnlyList<Picture> Pictures { get; set; }
        public IReadOnlyList<Sheet> SheetList { get; set; }
        /// <summary>
        /// Fixed, so nothing assigned to this object can change which library it reports.
        /// </summary>
        public ModelLibraryType ModelLibraryType => ModelLibraryType.TemplateLibrary;
    }

    public sealed class Sheet {
        public string FileName { get; set; }
        public string FileVaultStoreName { get; set; }
        public string TemplatePath { get; set; }
        public bool CanRefreshUnfoldSize { get; set; }
    }
}
