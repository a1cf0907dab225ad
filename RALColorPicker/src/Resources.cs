namespace RALColorPicker
{
	using System.Resources;

	// Accessor for Resources.resx (hue group names Hues1..Hues9).
	internal static class Resources
	{
		/// <summary>
		/// This must match the embedded resource name, which includes the src folder.
		/// </summary>
		internal static ResourceManager ResourceManager { get; } = new ResourceManager("RALColorPicker.src.Resources", typeof(Resources).Assembly);
	}
}
