/*
 * Contract for listing the available part, assembly and drawing templates, each grouped as
 * read-only lists of SwTemplateFolder.
 */
using System.Collections.Generic;

namespace GalroLio.Sw.Controls
{
    public interface ISwTemplatesService
    {
        IReadOnlyList<SwTemplateFolder> GetPartTemplates();

        IReadOnlyList<SwTemplateFolder> GetAssemblyTemplates();

        IReadOnlyList<SwTemplateFolder> GetDrawingTemplates();
    }
}
