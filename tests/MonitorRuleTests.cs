/*
 * Tests the monitor's rules inside the test process, without starting the host: parsing of both
 * configuration files, control request files, XML output and its rotation, the sample list and the
 * counting of WMI errors. Install writes both configuration files into a new folder and calls
 * Configuration.Init, which takes the install folder from HA_INSTALL_PATH. ConfigurationFile.Read
 * must come after that, because it fills the parsed settings that the other calls return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Caltetix.HA.MidBase.Core;
using Caltetix.HA.SystemResourceMonitor.CommonFunction;
using Caltetix.HA.SystemResourceMonitor.ConfigurationFileFunction;
using Caltetix.HA.SystemResourceMonitor.ConfigurationFunction;
using Caltetix.HA.SystemResourceMonitor.OperationFunction;
using Dao = Caltetix.HA.SystemResourceMonitor.ConfigurationFunction.Dao;

namespace Tests;

public class MonitorRuleTests
{
	private static string Install(string conf, string sg)
	{
		string path = TestEnv.NewInstallPath();
		Directory.CreateDirectory(Path.Combine(path, "etc"));
		File.WriteAllText(Path.Combine(path, "etc", "hasrm.conf"), conf);
		File.WriteAllText(Path.Combine(path, "etc", "hasrm_sg.conf"), sg);
		Configuration.Init();
		return path;
	}

	[Fact]
	public void Settings_KeysCommentsAndOptionSections()
	{
		// Spaces around = are trimmed, and comment and blank lines give no keys. Keys after
		// [DISKCAPACITY] belong only to that option section, so the top-level MONITOR_INTERVAL
		// stays 5.
		Install("# c\nMONITOR_INTERVAL = 5\n\n[DISKCAPACITY]\nMONITOR_INTERVAL=7\n", "");
		ConfigurationFile.Read();
		HaSrmConfig config = ConfigurationFile.HaSrmConfig;
		Assert.Equal("5", config.GetValue("MONITOR_INTERVAL"));
		Assert.Equal("7", config.GetOptionValue("DISKCAPACITY").GetValue("MONITOR_INTERVAL"));
		Assert.Null(config.GetValue("ANALYZE_INTERVAL"));
		Assert.Null(config.GetValue("# c"));
	}

	[Fact]
	public void SGFile_ResourcesSectionsLimitsAndActions()
	{
		Install("", "# monitors\n[s1]\nTYPE=sraw\nSYSTEM_LIMIT.CPU=80\nSYSTEM_LIMIT.SCRIPT_EXEC=/x.sh\nDISK_CAPACITY./var/a.b=10\n[p1]\nTYPE=psrw\n[s2]\nTYPE=sraw\n");
		ConfigurationFile.Read();
		// Resources keep their file order, and the leading comment line is not a resource.
		Assert.Equal(new[] { "s1", "p1", "s2" }, ConfigurationFile.HaSrmAnalyzeConfigList.Select(a => a.ResourceName));
		Assert.Equal(new[] { "s1", "s2" }, ConfigurationFile.GetResourceListByConfiguration("sraw"));
		Assert.Null(ConfigurationFile.GetHaSrmAnalyzeByResourceName("none"));
		HaSrmAnalyze s1 = ConfigurationFile.GetHaSrmAnalyzeByResourceName("s1");
		// Keys are split at the first dot. SCRIPT_EXEC is stored as an action and not as a limit,
		// and DISK_CAPACITY./var/a.b keeps the later dots in the key /var/a.b.
		Assert.Equal("/x.sh", s1.GetValue("SYSTEM_LIMIT").GetActions("SCRIPT_EXEC"));
		Assert.Equal(new Dictionary<string, string> { ["CPU"] = "80" }, s1.GetValue("SYSTEM_LIMIT").Limits);
		Assert.Equal("10", s1.GetValue("DISK_CAPACITY").Limits["/var/a.b"]);
		// A section with no PROCESS_LIMIT entries still returns an empty limit set.
		Assert.Empty(s1.GetValue("PROCESS_LIMIT").Limits);
		// Asking a group for an action it lacks throws; it does not return null.
		Assert.Throws<KeyNotFoundException>(() => s1.GetValue("DISK_CAPACITY").GetActions("SCRIPT_EXEC"));
		// Every monitor starts in background; MON_START of one takes its type out of background.
		Assert.True(Common.IsBackGroundByRscType("sraw"));
		// BackGroundOff returns true for a known resource and takes its whole type (sraw) out of
		// background, while psrw stays in background.
		Assert.True(Common.BackGroundOff("s1"));
		Assert.False(Common.BackGroundOff("none"));
		Assert.False(Common.IsBackGroundByRscType("sraw"));
		Assert.True(Common.IsBackGroundByRscType("psrw"));

		// Each of these makes Read throw: a key before any section, a line without =, and a key
		// without a group prefix.
		foreach (string bad in new[] { "TYPE=sraw\n", "[s1]\nNOT A LINE\n", "[s1]\nCPU=1\n" })
		{
			File.WriteAllText(Path.Combine(Common.GetInstallPath(), "etc", "hasrm_sg.conf"), bad);
			Assert.Throws<SGFileReadException>(ConfigurationFile.Read);
		}
	}

	[Fact]
	public void ControlFiles_ValidityOrderAndDeletion()
	{
		string folder = Path.Combine(Install("", ""), "work", "event");
		EventControl.AllDeleteFile();
		var contents = new[] { "MON_STOP m1", "MON_START", "STOP now", "stop", "1", "ANALYZE", "MON_START m2\n", "" };
		// The names count down (r8 first) while the write times rise, so a result in content order
		// shows that files are ordered by last write time, not by name.
		for (int i = 0; i < contents.Length; i++)
		{
			string file = Path.Combine(folder, "r" + (contents.Length - i) + ".ctl");
			File.WriteAllText(file, contents[i]);
			File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(i - 10));
		}
		// Only .ctl files are read; keep.txt is neither parsed nor deleted.
		File.WriteAllText(Path.Combine(folder, "keep.txt"), "STOP");

		List<EventControl> controls = EventControl.CheckEventControlFile();
		// Valid entries: MON_STOP with a name, ANALYZE, and MON_START with a name and a trailing
		// newline. Invalid: MON_START without a name, STOP with an extra word, lowercase stop, a
		// bare number and an empty file.
		Assert.Equal(new[] { true, false, false, false, false, true, true, false }, controls.Select(c => c.isValid));
		Assert.Equal(EventControlType.MON_STOP, controls[0].Type);
		Assert.Equal("m1", controls[0].Monname);
		Assert.Equal("m2", controls[6].Monname);
		Assert.Equal(EventControlType.ANALYZE, controls[5].Type);

		EventControl.AllDeleteFile();
		Assert.Equal(new[] { "keep.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName));
	}

	private static void WriteMonitor(string path, int maxFileSizeKB, string value)
	{
		// As XMLCommon_AppendsAndRotates shows, maxFileSizeKB sets the rotation size and 3 the
		// number of files kept.
		var xml = new XMLCommon(path, XMLMode.ReadWrite, maxFileSizeKB, 3, true, false);
		xml.SetStartElement("list");
		xml.SetStartElement("Monitor");
		xml.SetEncodedElementString("PName", value);
		xml.SetEndElement();
		xml.Close("list");
	}

	[Fact]
	public void XMLCommon_AppendsAndRotates()
	{
		string path = Path.Combine(TestEnv.NewInstallPath(), "list.xml");
		WriteMonitor(path, 1024, "a b/<c>&");
		WriteMonitor(path, 1024, "日本");
		XElement[] monitors = XDocument.Load(path).Root.Elements("Monitor").ToArray();
		// SetEncodedElementString stores the text escaped, so the test unescapes it to get back
		// spaces, slashes, markup characters and non-ASCII text. The second write appends to the
		// same root.
		Assert.Equal(new[] { "a b/<c>&", "日本" }, monitors.Select(m => Uri.UnescapeDataString((string)m.Element("PName"))));

		// A file at 1 KB or more is moved to .1 (.1 to .2), three files in all.
		string big = new string('x', 1100);
		// The 1100-character write i=0 pushes the file past 1 KB, so each later write rotates
		// first. After five writes, the current file holds 4, .1 holds 3 and .2 holds 2, and the
		// rest is dropped.
		for (int i = 0; i < 5; i++)
		{
			WriteMonitor(path, 1, big + i);
		}
		Assert.Single(XDocument.Load(path).Root.Elements("Monitor"));
		Assert.Contains(big + "4", File.ReadAllText(path));
		Assert.Contains(big + "3", File.ReadAllText(path + ".1"));
		Assert.Contains(big + "2", File.ReadAllText(path + ".2"));
		Assert.False(File.Exists(path + ".3"));
	}

	private static CollectInfo Sample() => new CollectInfo(DateTime.Now, new Dictionary<string, List<ITable>>());

	[Fact]
	public void CollectInfoList_HandOutClearAndKeepOnFailure()
	{
		// The list is created with room for three samples.
		var list = new CollectInfoList(3);
		CollectInfo first = Sample();
		list.SetCollectList(first);
		for (int i = 0; i < 3; i++)
		{
			list.SetCollectList(Sample());
		}
		// The oldest goes past maxCount.
		Assert.Equal(3, list.Count);
		Assert.DoesNotContain(first, list.GetNewCollectList());

		// A failed write keeps the samples for the next output.
		list.GetAllCollectList();
		// AddCollectList after the hand-out, as on a failed write, makes AllClear keep all three
		// samples.
		list.AddCollectList();
		list.AllClear();
		Assert.Equal(3, list.Count);

		// A sample collected after the hand-out stays.
		list.GetAllCollectList();
		CollectInfo later = Sample();
		list.SetCollectList(later);
		list.AllClear();
		Assert.Equal(new[] { later }, list.GetNewCollectList());
	}

	private static Exception RunCollect(CollectCoreWmiName name)
	{
		// The Collect array is indexed by the enum value. Exception is null after a successful run
		// and holds the failure otherwise.
		var collect = SRMOperationFactory.Collect()[(int)name];
		collect.InvokeAsync();
		collect.WaitAsync(30000);
		return collect.Exception;
	}

	[Fact]
	public void WMIErr_CountsFailuresInARowAndClearsOnSuccess()
	{
		string name = CollectCoreWmiName.Win32_PerfFormattedData_PerfOS_System.ToString();
		try
		{
			// Points the reads at a new folder, so the PerfOS System collect fails.
			Environment.SetEnvironmentVariable("WMI_PROC_ROOT", TestEnv.NewInstallPath());
			Assert.NotNull(RunCollect(CollectCoreWmiName.Win32_PerfFormattedData_PerfOS_System));
			Assert.NotNull(RunCollect(CollectCoreWmiName.Win32_PerfFormattedData_PerfOS_System));
			WMIErr failed = new Dao.WMIErr().Read(name);
			// Two failures in a row give a count of 2 and set the error flag, but not yet the end
			// flag.
			Assert.Equal(2, failed.WmiErrCount);
			Assert.True(failed.ErrSituation.ErrorFlag);
			Assert.False(failed.EndFlag);
		}
		finally
		{
			// Restoring the variable in finally lets later collects read the real /proc even if an
			// assertion fails.
			Environment.SetEnvironmentVariable("WMI_PROC_ROOT", null);
		}
		Assert.Null(RunCollect(CollectCoreWmiName.Win32_PerfFormattedData_PerfOS_System));
		WMIErr cleared = new Dao.WMIErr().Read(name);
		// A success resets the count and the error flag, and OldErrorFlag records the earlier
		// error.
		Assert.Equal(0, cleared.WmiErrCount);
		Assert.False(cleared.ErrSituation.ErrorFlag);
		Assert.True(cleared.ErrSituation.OldErrorFlag);
		Assert.NotEmpty(new Dao.PerfOSSystem().Enumerate());

		// An unknown class sets the end flag.
		var unknown = new WMICollect((CollectCoreWmiName)99);
		unknown.InvokeAsync();
		unknown.WaitAsync(30000);
		Assert.True(new Dao.WMIErr().Read("99").EndFlag);
	}
}
