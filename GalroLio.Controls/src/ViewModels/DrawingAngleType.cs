/*
 * Enumerates the two drawing angle choices, with their values fixed at 0 and 1.
 */
using System.Windows;
using System.Windows.Interop;
using GalroLio.Controls.UIProperties;
using Serilog;

namespace GalroLio.Controls.ViewModels
{
    public enum DrawingAngleType
    {
        Draing1st = 0,
        Draing3st = 1
    }
}
