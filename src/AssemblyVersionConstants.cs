/// <summary>
/// Compile-time version strings; FullVersion appends a build suffix to ManualVersion.
/// </summary>
internal class AssemblyVersionConstants
{
	#region Members
	public const string ManualVersion = "0.1.122";
	/// <summary>
	/// Concatenated at compile time to "0.1.122.6838".
	/// </summary>
	public const string FullVersion = ManualVersion + ".6838";
	private const string AppVersionTimestamp = "6838";
	#endregion
}
