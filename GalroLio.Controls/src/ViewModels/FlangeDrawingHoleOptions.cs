/*
 * Flange drawing hole choices: hide, fixed diameter, or relative to thickness.
 */
namespace GalroLio.Controls.ViewModels
{
    public enum FlangeDrawingHoleOptions
    {
        Hide = 0,
        FixedDiameter,
        ThicknessRelative
    }
}
