using System.Collections.Generic;
using System.IO;

/// <summary>
/// File and stream helpers.
/// </summary>
public static class UKIO
{
	/// <summary>
	/// The paths of all files under root, in its subfolders too.
	/// </summary>
	public static IEnumerable<string> EnumFilesDeep(string root)
	{
		return Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories);
	}

	/// <summary>
	/// Copies what is left of input to output, bufferSize bytes at a time.
	/// </summary>
	public static void StreamCopyTo(Stream input, Stream output, int bufferSize)
	{
		input.CopyTo(output, bufferSize);
	}
}
