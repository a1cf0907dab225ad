/*
 * Picks the WPF data template for each UI property view model by its runtime type, mapping every
 * supported property class to one template property on this selector. The templates are plain
 * properties, so each must be assigned before an item of its type is shown; an unassigned one is
 * returned as null.
 */
using System;
using GalroLio.Controls.UIProperties;
using System.Windows;
using System.Windows.Controls;

namespace GalroLio.Controls.TemplateSelector;

public sealed class UIPropertyTemplateSelector:DataTemplateSelector
{
    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        // A null item yields no template instead of reaching the switch.
        if(item is null) return null;
        // Arms are tried in order and the first type match wins, so a class deriving from another
        // listed class must sit above it; any type not listed, including a newly added property
        // class, throws NotSupportedException carrying the item's text.
        return item switch
        {
            BoolUIProperty => BoolUIPropertyDT,
            NumberSelectUIProperty => NumberSelectUIPropertyDT,
            NumberUIProperty => NumberUIPropertyDT,
            StringSelectUIProperty => StringSelectUIPropertyDT,
            StringUIProperty => StringUIPropertyDT,
            IntUIProperty => IntUIPropertyDT,
            IntSelectUIProperty => IntSelectUIPropertyDT,
            MutiBoolSelectUIProperty => MutiBoolSelectUIPropertyDT,
            MutiNumberSelectUIProperty => MutiNumberSelectUIPropertyDT,
            MutiNumberUIProperty => MutiNumberUIPropertyDT,
            MutiStringSelectUIProperty => MutiStringSelectUIPropertyDT,
            MutiStringUIProperty => MutiStringUIPropertyDT,
            RangeNumberUIProperty => RangeNumberUIPropertyDT,
            RangeNumberSelectUIProperty => RangeNumberSelectUIPropertyDT,
            RALColorSelectUIProperty => RALColorSelectUIPropertyDT,
            EmptyUIProperty => EmptyUIPropertyDT,
            _ => throw new NotSupportedException(item.ToString())
        };
    }

    public DataTemplate BoolUIPropertyDT { get; set; }

    public DataTemplate NumberSelectUIPropertyDT { get; set; }

    public DataTemplate NumberUIPropertyDT { get; set; }

    public DataTemplate StringUIPropertyDT { get; set; }

    public DataTemplate StringSelectUIPropertyDT { get; set; }

    public DataTemplate MutiBoolSelectUIPropertyDT { get; set; }

    public DataTemplate MutiNumberSelectUIPropertyDT { get; set; }

    public DataTemplate MutiNumberUIPropertyDT { get; set; }

    public DataTemplate MutiStringSelectUIPropertyDT { get; set; }

    public DataTemplate MutiStringUIPropertyDT { get; set; }

    public DataTemplate RangeNumberUIPropertyDT { get; set; }

    public DataTemplate RangeNumberSelectUIPropertyDT { get; set; }

    public DataTemplate IntUIPropertyDT { get; set; }

    public DataTemplate IntSelectUIPropertyDT { get; set; }

    public DataTemplate RALColorSelectUIPropertyDT { get; set; }

    public DataTemplate EmptyUIPropertyDT { get; set; }
}
