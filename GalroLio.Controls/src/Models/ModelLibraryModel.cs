/*
 * Callback signature for node selection; handlers receive the selected ModelLibraryNodeModel.
 */
namespace GalroLio.Controls.Models
{
    public delegate void NodeSelected(ModelLibraryNodeModel node);
}
