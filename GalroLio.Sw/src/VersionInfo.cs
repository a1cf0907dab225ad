/// <summary>
/// Exposes the version string as a public constant, which C# compiles directly into any code that
/// reads it.
/// </summary>
public class VersionInfo
{
    public const string Version = "v1.64.2";
}
