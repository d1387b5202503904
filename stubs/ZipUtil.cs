// Replacement (stand-in) for the native ZipUtil plugin (ZipUtil.Prepare / ZipUtil.Unzip); it hands
// the work on to System.IO.Compression.
using System.IO.Compression;

public static class ZipUtil
{
	/// <summary>The native plugin needs setting up first; this replacement has nothing to prepare.</summary>
	public static void Prepare()
	{
	}

	/// <summary>Extracts zipFile into outDirectory (created if missing, files overwritten); a bad zip throws.</summary>
	public static void Unzip(string zipFile, string outDirectory)
	{
		ZipFile.ExtractToDirectory(zipFile, outDirectory, true);
	}
}
