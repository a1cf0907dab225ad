/*
 * View model for a color chosen from the RAL classic colors, where Value holds the color name and
 * SelectedColor the matching color object.
 */
using GalroLio.Client.Attributes;
using CommunityToolkit.Mvvm.ComponentModel;
using RALColorPicker;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GalroLio.Controls.UIProperties;

[PropertyDefinition("单值-颜色-选择")]
public partial class RALColorSelectUIProperty : UIProperty
{
	public RALColorSelectUIProperty(string name, string description, string value, IReadOnlyList<string> options, string? id = null) : base(name, description, id)
	{
		_value = value;
		Options = options;
		_selectedColor = RALClassicColor.RALClassicColors.FirstOrDefault(p => p.Name == value);
		// Keeps only the options that name a known RAL classic color, in option order, dropping
		// unknown names.
		PreDefineColors = new ObservableCollection<RALClassicColor>(options.Select(p => RALClassicColor.RALClassicColors.FirstOrDefault(c => c.Name == p)).Where(c => c != null));
	}

	[ObservableProperty]
	private string _value;

	public IReadOnlyList<string> Options;

	private RALClassicColor _selectedColor;

	public RALClassicColor SelectedColor
	{
		get => _selectedColor;
		// Setting a color updates Value with its notification, and null clears it; setting Value
		// does not update SelectedColor, and SelectedColor raises no change of its own.
		set
		{
			_selectedColor = value;
			Value = _selectedColor?.Name;
		}
	}

	[ObservableProperty]
	private bool _editable;

	public ObservableCollection<RALClassicColor> PreDefineColors { get; set; }

	public override object GetValue()
	{
		return Value;
	}
}
