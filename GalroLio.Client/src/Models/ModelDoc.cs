/*
 * A document entry of a model data item, with its template id, name, file name, vault store names
 * for the file and its PDF, and Idx.
 */
namespace GalroLio.Client.Models {
    public sealed class ModelDoc {
        public string CommonDataId { get; set; }
        public string TplId { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }
        public string FileVaultStoreName { get; set; }
        public string PdfVaultStoreName { get; set; }
        public int Idx { get; set; }
    }
}
