/*
 * Runs the example host as a child process and checks its jobs through the files it leaves in the
 * install folder. MainRun is an xUnit class fixture built once for MonitorJobTests. Its
 * constructor drives one long host run with requests and waits, and stores snapshots of
 * work/shm.txt, a deletion check and the exit code; the tests only read these. Other tests start
 * their own short HostRun with different settings. Monitors reads the Monitor elements of an XML
 * output and of its .1 rotation, older file first, so the samples come in time order.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace Tests;

/// <summary>
/// One run of the example host through the jobs: start with a stale request, MON_START, the
/// scheduled collects and analyses with notices and actions, disk capacity, MON_STOP, stat info, STOP.
/// </summary>
public sealed class MainRun
{
	/// <summary>
	/// sys1 has a memory limit of 0, and proc1 a memory limit of 1 on processes named dotnet, which
	/// includes the host itself. The tests expect both to exceed their limits and run the script
	/// action. sys2 (limit 100) and proc2 (no limits) are expected to stay clear, and only sys1 has
	/// a disk capacity entry, which is on /.
	/// </summary>
	public static readonly string Sg =
		$"[sys1]\nTYPE=sraw\nSYSTEM_LIMIT.MEMORY=0\nSYSTEM_LIMIT.SCRIPT_EXEC={HostRun.Script}\nDISK_CAPACITY./=1000000000\n" +
		"[sys2]\nTYPE=sraw\nSYSTEM_LIMIT.MEMORY=100\n" +
		$"[proc1]\nTYPE=psrw\nPROCESS_LIMIT.NAME=dotnet\nPROCESS_LIMIT.MEMORY=1\nPROCESS_LIMIT.SCRIPT_EXEC={HostRun.Script}\n" +
		"[proc2]\nTYPE=psrw\n";

	public HostRun Run { get; }

	public string ShmBeforeStop { get; }

	public string ShmAfterMonStop { get; }

	public bool InvalidRequestDeleted { get; }

	public int ExitCode { get; }

	public MainRun()
	{
		// The stale STOP is written before the process starts, so the run only goes on if the host
		// deletes that file at start instead of obeying it.
		Run = new HostRun(HostRun.Conf(3, "ENABLE"), Sg, staleRequest: "STOP");
		// The pause lets start-up finish before the real requests are written.
		Thread.Sleep(2000);
		Run.Request("a", "MON_START sys1");
		Run.Request("b", "MON_START proc1");
		// HELLO is not a valid request; InvalidRequestDeleted records whether the host removed the
		// file anyway.
		Run.Request("c", "HELLO");
		// Waits up to 40 seconds for every expected notice to appear in shm.txt. The result is not
		// asserted here; the tests check the snapshot instead.
		HostRun.WaitFor(() => new[] { "error system sys1", "clear system sys2", "error process proc1", "clear process proc2", "error diskcap sys1" }
			.All(Run.Read("work/shm.txt").Contains), 40);
		InvalidRequestDeleted = !File.Exists(Run.PathOf("work/event/c.ctl"));
		ShmBeforeStop = Run.Read("work/shm.txt");

		Run.Request("d", "MON_STOP proc1");
		// The host deletes a request file after reading it, so its disappearance shows that
		// MON_STOP was taken.
		HostRun.WaitFor(() => !File.Exists(Run.PathOf("work/event/d.ctl")), 10);
		// Only the text appended after this length is kept, so ShmAfterMonStop holds about seven
		// seconds of notices with proc1 stopped.
		int mark = Run.Read("work/shm.txt").Length;
		Thread.Sleep(7000);
		ShmAfterMonStop = Run.Read("work/shm.txt").Substring(mark);

		// The stat-info task runs every 60 seconds.
		HostRun.WaitFor(() => File.Exists(Run.PathOf("data/hasrm_statinfo.csv")), 80);
		// STOP ends the loop; End then closes standard input and returns the exit code, which
		// Start_DeletesStaleRequests expects to be 0.
		Run.Request("e", "STOP");
		ExitCode = Run.End();
	}
}

public class MonitorJobTests : IClassFixture<MainRun>
{
	private readonly MainRun main;

	public MonitorJobTests(MainRun main)
	{
		this.main = main;
	}

	/// <summary>
	/// Missing files are skipped, so before the first rotation only the current file is read.
	/// </summary>
	private static XElement[] Monitors(HostRun run, string file) =>
		new[] { file + ".1", file }.Where(f => File.Exists(run.PathOf(f)))
			.SelectMany(f => XDocument.Load(run.PathOf(f)).Root.Elements("Monitor")).ToArray();

	[Fact]
	public void Start_DeletesStaleRequests_AndMonitors()
	{
		// A stale STOP left before the start would have ended the loop at once.
		Assert.False(File.Exists(main.Run.PathOf("work/event/stale.ctl")));
		// More than five samples show that the run went on, so the stale STOP was not obeyed.
		Assert.True(Monitors(main.Run, "data/hasrm_monitor_list.xml").Length > 5);
		Assert.Equal(0, main.ExitCode);
	}

	[Fact]
	public void Start_WithoutSGFile_EndsWithCode1AndEvent()
	{
		// Without hasrm_sg.conf the host is expected to exit by itself with code 1 and log the
		// event.
		var run = new HostRun(HostRun.Conf(3, "DISABLE"), null);
		Assert.Equal(1, run.End());
		Assert.Contains("[EVENT 3221245773]", run.Read("log/SRMHost.log"));
	}

	[Fact]
	public void Collect_WritesSamplesOfThisMachine()
	{
		XElement monitor = Monitors(main.Run, "data/hasrm_monitor_list.xml").Last();
		// MemTotal in /proc/meminfo is given in kB, so TotalSize must hold the same number in the
		// same unit.
		ulong memTotal = ulong.Parse(Regex.Match(File.ReadAllText("/proc/meminfo"), @"MemTotal:\s+(\d+)").Groups[1].Value);
		Assert.Equal(memTotal, (ulong)monitor.Element("System").Element("Memory").Element("TotalSize"));
		Assert.Equal(Environment.ProcessorCount, (int)monitor.Element("System").Element("CPU").Element("Count"));
		// The sampled process list must include the host's own PID.
		Assert.Contains(monitor.Element("ProcessList").Elements("Process"), p => (int)p.Element("PID") == main.Run.Process.Id);
		// One sample a second: consecutive samples are 1 to a few seconds apart.
		long[] ticks = Monitors(main.Run, "data/hasrm_monitor_list.xml").Select(m => (long)m.Element("Header").Element("TickTime")).ToArray();
		// Zip with Skip(1) pairs each tick with the next one; for example, ticks 10, 11 and 13
		// give differences 1 and 2, both inside 1 to 5.
		Assert.All(ticks.Zip(ticks.Skip(1), (a, b) => b - a), d => Assert.InRange(d, 1, 5));
	}

	[Fact]
	public void Analyze_NotifiesAndActsByTheLimits_AndRotatesTheXml()
	{
		string shm = main.ShmBeforeStop;
		// Exceeded, not exceeded, and the section absent.
		Assert.Contains("error system sys1", shm);
		Assert.Contains("clear system sys2", shm);
		Assert.DoesNotContain("error system sys2", shm);
		Assert.Contains("error process proc1", shm);
		Assert.Contains("clear process proc2", shm);
		Assert.DoesNotContain("error process proc2", shm);
		Assert.Contains("action SYSTEM_LIMIT sys1", shm);
		Assert.Contains("action PROCESS_LIMIT proc1", shm);
		Assert.DoesNotMatch("action \\S+ (sys2|proc2)", shm);
		// MONITOR_FILE_NUM=2 allows only the current file and .1, so the XML has rotated but never
		// to .2.
		Assert.True(File.Exists(main.Run.PathOf("data/hasrm_monitor_list.xml.1")));
		Assert.False(File.Exists(main.Run.PathOf("data/hasrm_monitor_list.xml.2")));
	}

	[Fact]
	public void DiskCapacity_WritesItsXmlAndNotifies()
	{
		XElement monitor = Monitors(main.Run, "data/hasrm_diskcapacity_monitor_list.xml").Last();
		Assert.Contains(monitor.Element("MountList").Elements("Mount"), m => (string)m.Element("MountPoint") == "/");
		Assert.Contains("error diskcap sys1", main.ShmBeforeStop);
		Assert.DoesNotContain("diskcap sys2", main.ShmBeforeStop);
	}

	[Fact]
	public void ControlRequests_StartAndStopMonitors()
	{
		// MON_START: the monitor leaves background and gets its clear notice.
		Assert.Contains("clear system sys1", main.ShmBeforeStop);
		Assert.True(main.InvalidRequestDeleted);
		// MON_STOP proc1: no more process notices, while the system ones go on.
		Assert.Contains("error system sys1", main.ShmAfterMonStop);
		// The spaces around "process" limit the match to notice lines such as "error process
		// proc1".
		Assert.DoesNotContain(" process ", main.ShmAfterMonStop);
	}

	[Fact]
	public void StatInfo_AppendsTheNewestSystemRow()
	{
		string[] lines = File.ReadAllLines(main.Run.PathOf("data/hasrm_statinfo.csv"));
		// The first row is a timestamp followed by four numeric fields.
		Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d,\d+,\d+,\d+,\d+$", lines[0]);
	}

	[Fact]
	public void AnalyzeRequest_StopRequest_AndUnload()
	{
		// ANALYZE_INTERVAL 3600 keeps the scheduled analysis from running during the test, so the
		// XML can only come from the ANALYZE request. stat 0 turns off stat info, which the last
		// assertion checks.
		var run = new HostRun(HostRun.Conf(3600, "DISABLE", stat: 0), MainRun.Sg);
		Thread.Sleep(3000);
		run.Request("a", "ANALYZE");
		string xml = "data/hasrm_monitor_list.xml";
		Assert.True(HostRun.WaitFor(() => File.Exists(run.PathOf(xml)), 10));
		Thread.Sleep(1000);
		// The number of Monitor elements one second after the XML appears is the baseline for the
		// check after unload.
		int analyzed = Monitors(run, xml).Length;

		run.Request("b", "STOP");
		// Once the end line is logged, the count of collect starts must stay the same for 2.5
		// seconds. This shows that STOP halted collecting before End is called.
		Assert.True(HostRun.WaitFor(() => run.Read("log/SRMHost.log").Contains("] HA/SRMHost 終了\n"), 10));
		int collects = Regex.Matches(run.Read("log/SRMHost.log"), "SRMMonitor Collect 開始").Count;
		Thread.Sleep(2500);
		Assert.Equal(collects, Regex.Matches(run.Read("log/SRMHost.log"), "SRMMonitor Collect 開始").Count);

		// Unload analyses the samples collected since the ANALYZE request.
		Assert.Equal(0, run.End());
		// Unload writes the samples collected since the ANALYZE, so the XML must hold more Monitor
		// elements than the baseline.
		Assert.True(Monitors(run, xml).Length > analyzed);
		Assert.False(File.Exists(run.PathOf("data/hasrm_statinfo.csv")));
	}

	[Fact]
	public void WmiErrors_EndTheProcessWithCode1()
	{
		// The proc root holds only a copy of meminfo, so the other reads fail. The host must then
		// exit by itself within 40 seconds, with code 1 and the event in its log.
		string procRoot = Path.Combine(Path.GetTempPath(), "srm-proc-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(procRoot);
		File.Copy("/proc/meminfo", Path.Combine(procRoot, "meminfo"));
		var run = new HostRun(HostRun.Conf(3, "DISABLE"), MainRun.Sg, procRoot);
		Assert.True(run.Process.WaitForExit(40000));
		Assert.Equal(1, run.End());
		Assert.Contains("[EVENT 3221245779]", run.Read("log/SRMHost.log"));
	}
}
