/*
 * A WPF control for picking an RAL classic colour. At construction it splits the static
 * RALClassicColor.RALClassicColors list into groups and subscribes to each group's selection
 * event. A choice can come from a group or from the template's predefined list box. Either way,
 * the choice is written to SelectedRALColor and IsOpen is set to false, which lets a template
 * bound to IsOpen close its popup. OnApplyTemplate must run before list-box selections are
 * observed.
 */
namespace RALColorPicker
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;

	/// <summary>
	/// Parts are fetched with "as" in OnApplyTemplate, so a template without them leaves the
	/// matching field null.
	/// </summary>
	[TemplatePart(Name = PART_RALClassicColorPickerPopup, Type = typeof(Popup))]
	[TemplatePart(Name = PART_ColorsTab, Type = typeof(TabControl))]
	[TemplatePart(Name = PART_PreDefineListbox, Type = typeof(ListBox))]
	public class RALClassicColorPicker : Control
	{
		private const string PART_RALClassicColorPickerPopup = "PART_RALClassicColorPickerPopup";
		private const string PART_ColorsTab = "PART_ColorsTab";
		private const string PART_PreDefineListbox = "PART_PreDefineListbox";

		public static readonly DependencyProperty SelectedRALColorProperty
			   = DependencyProperty.Register(
				   nameof(SelectedRALColor),
				   typeof(RALClassicColor),
				   typeof(RALClassicColorPicker),
				   new PropertyMetadata(RALClassicColor.RAL1000));

		public static readonly DependencyProperty IsOpenProperty
			= DependencyProperty.Register(
				nameof(IsOpen),
				typeof(bool),
				typeof(RALClassicColorPicker),
				new UIPropertyMetadata(false));

		public static readonly DependencyProperty ShowAllColorsProperty
			= DependencyProperty.Register(
				nameof(ShowAllColors),
				typeof(bool),
				typeof(RALClassicColorPicker),
				new PropertyMetadata(true));

		/// <summary>
		/// There is no default value, so PreDefineColors stays null until a caller or binding
		/// assigns a collection.
		/// </summary>
		public static readonly DependencyProperty PreDefineColorsProperty
			= DependencyProperty.Register(
				nameof(PreDefineColors),
				typeof(ObservableCollection<RALClassicColor>),
				typeof(RALClassicColorPicker),
				new PropertyMetadata());

		public RALClassicColorPicker()
		{
			// The groups are built once per instance and are never rebuilt. The handlers added
			// below are never removed, so every group lives as long as the control.
			RALClassicColorGroups = new ObservableCollection<RALClassicColorGroup>(GenerateGroup());
			foreach (RALClassicColorGroup group in RALClassicColorGroups)
			{
				group.OnColorSelected += Group_OnColorSelected;
			}
		}

		/// <summary>
		/// All groups share this handler, so the most recent selection in any group overwrites
		/// SelectedRALColor.
		/// </summary>
		private void Group_OnColorSelected(
			RALClassicColor color)
		{
			this.SelectedRALColor = color;
			this.IsOpen = false;
		}

		static RALClassicColorPicker()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(RALClassicColorPicker),
				new FrameworkPropertyMetadata(typeof(RALClassicColorPicker)));

		}

		TabControl _colorsTab;

		Popup _ralClassicColorPickerPopup;
		ListBox _preDefineListbox;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			this._ralClassicColorPickerPopup = this.GetTemplateChild(PART_RALClassicColorPickerPopup) as Popup;
			this._colorsTab = this.GetTemplateChild(PART_ColorsTab) as TabControl;
			// OnApplyTemplate can run again when the template is re-applied. Unhooking the
			// previous list box first stops an old box from still setting the colour.
			if (this._preDefineListbox != null)
			{
				this._preDefineListbox.SelectionChanged -= this._preDefineListbox_SelectionChanged;
			}
			this._preDefineListbox = this.GetTemplateChild(PART_PreDefineListbox) as ListBox;
			if (this._preDefineListbox != null)
			{
				this._preDefineListbox.SelectionChanged += this._preDefineListbox_SelectionChanged;
			}
		}

		private void _preDefineListbox_SelectionChanged(
			object sender,
			SelectionChangedEventArgs e)
		{
			// Clearing the selection gives a null SelectedItem, which is ignored instead of
			// overwriting SelectedRALColor with null.
			var listBox = sender as ListBox;
			if (listBox != null)
			{
				var selectRAL = listBox.SelectedItem as RALClassicColor;
				if (selectRAL != null)
				{
					this.SelectedRALColor = selectRAL;
					this.IsOpen = false;
				}
			}
		}

		private static IEnumerable<RALClassicColorGroup> GenerateGroup()
		{
			// Colours are keyed by the fourth character of Name. For a name such as "RAL1000" the
			// key is '1'. GroupBy keeps the order in which keys first appear.
			var groupings = RALClassicColor.RALClassicColors.GroupBy(p => p.Name[3]);
			foreach (var grouping in groupings)
			{
				// The key '1' looks up the resource "Hues1". If there is no such string, the label
				// falls back to the key itself, "1".
				var hue = RALColorPicker.Resources.ResourceManager.GetString($"Hues{grouping.Key}")
					?? grouping.Key.ToString();

				yield return new RALClassicColorGroup(
					hue,
					new List<RALClassicColor>(grouping));
			}
		}

		public RALClassicColor SelectedRALColor
		{
			get => (RALClassicColor)GetValue(SelectedRALColorProperty);
			set => SetValue(SelectedRALColorProperty, value);
		}

		public bool IsOpen
		{
			get => (bool)GetValue(IsOpenProperty);
			set => SetValue(IsOpenProperty, value);
		}

		public ObservableCollection<RALClassicColor> PreDefineColors
		{
			get => (ObservableCollection<RALClassicColor>)GetValue(PreDefineColorsProperty);
			set => SetValue(PreDefineColorsProperty, value);
		}

		public bool ShowAllColors
		{
			get => (bool)GetValue(ShowAllColorsProperty);
			set => SetValue(ShowAllColorsProperty, value);
		}

		public ObservableCollection<RALClassicColorGroup> RALClassicColorGroups
		{
			get;
		}

		public delegate void OnColorSelected(RALClassicColor color);
		public sealed class RALClassicColorGroup
		{
			public event OnColorSelected OnColorSelected;

			private RALClassicColor _selectedColor;
			public RALClassicColorGroup(
				string groupName,
				IReadOnlyList<RALClassicColor> ralClassicColors)
			{
				GroupName = groupName;
				RALClassicColors = ralClassicColors;
			}

			public string GroupName { get; }

			public IReadOnlyList<RALClassicColor> RALClassicColors { get; }

			public RALClassicColor SelectedColor
			{
				get => _selectedColor;
				set
				{
					// The value is stored before the event fires, so handlers read the new value.
					// Assigning null updates the field silently. Assigning the same colour again
					// fires the event again.
					_selectedColor = value;
					if (SelectedColor != null)
					{
						this.OnColorSelected?.Invoke(SelectedColor);
					}
				}
			}

			public override string ToString()
			{
				// A group named "X" holding 3 colours yields "X(3)".
				return $"{GroupName}({RALClassicColors.Count})";
			}
		}
	}
}
