/*
 * Common read-only view of a model library item: file names paired with the vault store names used
 * to fetch them, plus the library it belongs to.
 */
using System.Collections.Generic;

namespace GalroLio.Client.Models {
    public interface IModelDataItem {
        string Id { get; }
        string ClassifyId { get; }
        string DisplayName { get; }
        string ModelFileName { get; }
        string ModelVaultStoreName { get; }
        string PreviewFileName { get; }
        string PreviewVaultStoreName { get; }
        string ImageFileName { get; }
        string ImageVaultStoreName { get; }
        string Qtip { get; }
        IReadOnlyList<ModelProperty> Properties { get; }
        IReadOnlyList<ModelDoc> Docs { get; }
        IReadOnlyList<Picture> Pictures { get; }
        ModelLibraryType ModelLibraryType { get; }
    }

    /// <summary>
    /// Member names are sent as URL path segments by GalroLioClient, so renaming one changes the
    /// requested path.
    /// </summary>
    public enum ModelLibraryType {
        ModeLibrary,
        TemplateLibrary
    }
}
