using System;
using System.IO;
using System.Runtime.InteropServices;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Test helpers: a fresh install folder that the native log stand-in also sees.
/// </summary>
internal static class TestEnv
{
	[DllImport("libc", EntryPoint = "setenv")]
	private static extern int setenv(string name, string value, int overwrite);

	/// <summary>
	/// Makes an empty folder and points HA_INSTALL_PATH at it, for managed and native code alike.
	/// </summary>
	public static string NewInstallPath()
	{
		string path = Path.Combine(Path.GetTempPath(), "srm-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(path);
		Environment.SetEnvironmentVariable("HA_INSTALL_PATH", path);
		setenv("HA_INSTALL_PATH", path, 1);
		return path;
	}
}
