using System;
using System.IO;
using System.Linq;
using Caltetix.HA.MidBase.Util;

namespace Tests;

public class LogUtilTests
{
	private static readonly string Name = AppDomain.CurrentDomain.FriendlyName;

	// Opens a fresh install folder; Term makes the next call open the outputs there.
	private static string Fresh()
	{
		LogUtilCLP.Term();
		return Path.Combine(TestEnv.NewInstallPath(), "log");
	}

	private static string Main(string dir) => File.ReadAllText(Path.Combine(dir, Name + ".log"));

	private static string Ex(string dir) => File.ReadAllText(Path.Combine(dir, Name + "_ex.log"));

	[Fact]
	public void LogLines_ReachBothOutputs_WithLevelAndExceptionText()
	{
		string dir = Fresh();
		var ex = new InvalidOperationException("boom");
		LogUtilCLP.Trace("t1");
		LogUtilCLP.Trace("t2", ex);
		LogUtilCLP.Info("i1");
		LogUtilCLP.Info("i2", ex);
		LogUtilCLP.Warn("w1");
		LogUtilCLP.Warn("w2", ex);
		LogUtilCLP.Error("e1");
		LogUtilCLP.Error("e2", ex);
		foreach (string text in new[] { Main(dir), Ex(dir) })
		{
			Assert.Contains("[TRACE] HA/", text);
			Assert.Matches(@"\[TRACE\] \S+ t1\n", text);
			Assert.Matches(@"\[TRACE\] \S+ t2\nSystem.InvalidOperationException: boom", text);
			Assert.Matches(@"\[INFO\] \S+ i1\n", text);
			Assert.Matches(@"\[INFO\] \S+ i2\nSystem.InvalidOperationException: boom", text);
			Assert.Matches(@"\[WARN\] \S+ w1\n", text);
			Assert.Matches(@"\[WARN\] \S+ w2\nSystem.InvalidOperationException: boom", text);
			Assert.Matches(@"\[ERROR\] \S+ e1\n", text);
			Assert.Matches(@"\[ERROR\] \S+ e2\nSystem.InvalidOperationException: boom", text);
		}

		// Term closes both outputs; the next call opens them again (here in a new folder).
		string next = Fresh();
		LogUtilCLP.Info("after term");
		Assert.Contains("after term", Main(next));
		Assert.Contains("after term", Ex(next));
		Assert.DoesNotContain("after term", Main(dir));
	}

	[Fact]
	public void EventLog_WritesOneEntryToMainOnly_WithIdAndArgumentsInOrder()
	{
		string dir = Fresh();
		LogUtilCLP.Info("start");
		LogUtilCLP.EventLog(3221245773u, true, "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l");
		LogUtilCLP.EventLog(1073762170u, true);
		LogUtilCLP.EventLog(2147504005u, false, "never");
		string main = Main(dir);
		// At most ten arguments are used.
		Assert.Matches(@"\[EVENT 3221245773\] \S+ abcdefghij\n", main);
		// No arguments give an empty text.
		Assert.Matches(@"\[EVENT 1073762170\] \S+ \n", main);
		Assert.DoesNotContain("2147504005", main);
		Assert.DoesNotContain("never", main);
		Assert.DoesNotContain("EVENT", Ex(dir));
	}

	[Fact]
	public void LogLines_MoveAFullOutputToDotOne()
	{
		string dir = Fresh();
		// Ten lines of 1 MB reach the 10 MB limit, so the eleventh moves them to .1 first.
		string big = new string('x', 1024 * 1024);
		for (int i = 0; i < 11; i++)
		{
			LogUtilCLP.Info(i + big);
		}
		string main = Path.Combine(dir, Name + ".log");
		Assert.Equal(10, File.ReadLines(main + ".1").Count());
		Assert.Single(File.ReadLines(main));
		Assert.Contains("10" + big, File.ReadAllText(main));
		Directory.Delete(dir, true);
	}
}
