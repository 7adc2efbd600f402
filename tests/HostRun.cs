using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests;

/// <summary>
/// The example host (SRMHost) in a child process on a temporary install folder, as the README
/// starts it; failures of the monitor end that process, not the test run.
/// </summary>
public sealed class HostRun
{
	public static readonly string Script = Path.Combine(AppContext.BaseDirectory, "shmwrite.sh");

	public string InstallPath { get; }

	public Process Process { get; }

	public HostRun(string conf, string sg, string procRoot = null, string staleRequest = null)
	{
		InstallPath = Path.Combine(Path.GetTempPath(), "srm-host-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(InstallPath, "etc"));
		File.WriteAllText(Path.Combine(InstallPath, "etc", "hasrm.conf"), conf);
		if (sg != null)
		{
			File.WriteAllText(Path.Combine(InstallPath, "etc", "hasrm_sg.conf"), sg);
		}
		if (staleRequest != null)
		{
			Request("stale", staleRequest);
		}
		var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "SRMHost.dll"))
		{
			RedirectStandardInput = true,
			UseShellExecute = false
		};
		start.Environment["HA_INSTALL_PATH"] = InstallPath;
		if (procRoot != null)
		{
			start.Environment["WMI_PROC_ROOT"] = procRoot;
		}
		Process = Process.Start(start);
	}

	public static string Conf(int analyze, string disk, int stat = 1) =>
		$"MONITOR_INTERVAL=1\nANALYZE_INTERVAL={analyze}\nMONITOR_FILE_SIZE=1024\nMONITOR_FILE_NUM=2\nSTATINFO_EXECUTE={stat}\n" +
		$"[DISKCAPACITY]\nMONITOR_DISK_CAPACITY={disk}\nMONITOR_INTERVAL=1\nANALYZE_INTERVAL={analyze}\nMONITOR_FILE_SIZE=1024\nMONITOR_FILE_NUM=2\n";

	public string PathOf(string relative) => Path.Combine(InstallPath, relative);

	public string Read(string relative) => File.Exists(PathOf(relative)) ? File.ReadAllText(PathOf(relative)) : "";

	/// <summary>
	/// Writes a control request as a whole file.
	/// </summary>
	public void Request(string name, string content)
	{
		string folder = PathOf("work/event");
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, name + ".tmp"), content);
		File.Move(Path.Combine(folder, name + ".tmp"), Path.Combine(folder, name + ".ctl"));
	}

	public static bool WaitFor(Func<bool> condition, int seconds)
	{
		for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < seconds; Thread.Sleep(200))
		{
			if (condition())
			{
				return true;
			}
		}
		return condition();
	}

	/// <summary>
	/// Ends standard input (the host then unloads) and returns the exit code.
	/// </summary>
	public int End()
	{
		if (!Process.HasExited)
		{
			Process.StandardInput.Close();
		}
		if (!Process.WaitForExit(60000))
		{
			Process.Kill();
		}
		return Process.ExitCode;
	}
}
