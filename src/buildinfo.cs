/// <summary>
/// Compile-time constants naming the build symbol set and the build timestamp.
/// </summary>
public class BuildInfo
{
	public const string BUILD_SYMBOLS = "DEFAULT";
	public const string BUILD_TIMESTAMP = "211101_1720";
}
