/*
 * Callback signature for value changes; handlers receive the UIProperty passed as sender.
 */
namespace GalroLio.Controls.UIProperties
{
    public delegate void NotifyValueChanged(UIProperty sender);
}
