/*
 * Enumerates bend-line options for flange drawings; None is zero, so it is the enum's default
 * value.
 */
using GalroLio.Controls.UIProperties;
using System.Windows;
using Serilog;
using System.Windows.Interop;

namespace GalroLio.Controls.ViewModels
{
    public enum FlangeDrawingBendLineOptions
    {
        None = 0,
        BendLine,
        BendMarkLine
    }
}
