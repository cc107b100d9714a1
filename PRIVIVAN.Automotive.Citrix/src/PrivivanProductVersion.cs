/// <summary>
/// Holds the product version and build date as compile-time string constants.
/// </summary>
public static class PrivivanProductVersion
{
	public const string ProductVersion = "25.5.9455.0";
	public const string ProductBuildDate = "06/11/2026";
}
