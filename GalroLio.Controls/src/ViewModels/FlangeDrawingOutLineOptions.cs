/*
 * Flange drawing outline choices: none, or draw an outline.
 */
namespace GalroLio.Controls.ViewModels
{
    public enum FlangeDrawingOutLineOptions
    {
        None = 0,
        OutLine
    }
}
