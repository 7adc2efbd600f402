// Stand-in for WMI (System.Management), which works on Windows only. It answers the six classes that
// the monitor's collectors query, from /proc (or the folder that WMI_PROC_ROOT names),
// /etc/os-release, /etc/passwd and DriveInfo, with the CLR types WMI gives (uint32 -> uint,
// uint64 -> ulong, dates as CIM_DATETIME text). Percentages are the CPU time between this query of
// the class and the previous one (the first query counts from boot or from the process start).
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.Management
{
	public enum ManagementStatus
	{
		InvalidClass = unchecked((int)0x80041010)
	}

	public class ManagementException : Exception
	{
		public ManagementException(ManagementStatus errorCode, string message) : base(message)
		{
			ErrorCode = errorCode;
		}

		public ManagementStatus ErrorCode { get; }
	}

	public class ManagementObject
	{
		private readonly Dictionary<string, object> properties;

		internal ManagementObject(Dictionary<string, object> properties)
		{
			this.properties = properties;
		}

		/// <summary>
		/// A property the row lacks throws KeyNotFoundException here, unlike WMI, which throws
		/// ManagementException for an unknown property.
		/// </summary>
		public object this[string propertyName] => properties[propertyName];

		/// <summary>
		/// Win32_Process's GetOwner (args: User, Domain) and GetOwnerSid (args: Sid; here the uid).
		/// Returns 0, or 2 (access denied) when the process has gone.
		/// </summary>
		public object InvokeMethod(string methodName, object[] args)
		{
			string uid = ProcFs.OwnerUid((uint)properties["ProcessId"]);
			if (uid == null)
			{
				return 2u;
			}
			// Any method name other than GetOwnerSid is answered as GetOwner here, whereas WMI
			// rejects a method that the class does not define.
			if (methodName == "GetOwnerSid")
			{
				args[0] = uid;
			}
			else
			{
				args[0] = ProcFs.UserName(uid);
				args[1] = Environment.MachineName;
			}
			return 0u;
		}
	}

	public class ManagementObjectCollection : IEnumerable<ManagementObject>
	{
		private readonly List<ManagementObject> objects;

		internal ManagementObjectCollection(List<ManagementObject> objects)
		{
			this.objects = objects;
		}

		public IEnumerator<ManagementObject> GetEnumerator() => objects.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class ManagementObjectSearcher
	{
		private readonly string className;

		/// <summary>
		/// Takes "SELECT * FROM &lt;class&gt;".
		/// </summary>
		public ManagementObjectSearcher(string queryString)
		{
			// Only the last space-separated word is taken as the class; a column list or WHERE
			// clause is not evaluated here, unlike WMI, which runs the whole WQL query.
			className = queryString.Trim().Split(' ').Last();
		}

		public ManagementObjectCollection Get()
		{
			List<Dictionary<string, object>> rows = className switch
			{
				"Win32_PerfFormattedData_PerfProc_Process" => ProcFs.PerfProcesses(),
				"Win32_PerfFormattedData_PerfOS_System" => ProcFs.PerfSystem(),
				"Win32_PerfFormattedData_PerfOS_Processor" => ProcFs.PerfProcessors(),
				"Win32_LogicalDisk" => ProcFs.LogicalDisks(),
				"Win32_Process" => ProcFs.Processes(),
				"Win32_OperatingSystem" => ProcFs.OperatingSystem(),
				_ => throw new ManagementException(ManagementStatus.InvalidClass, "Invalid class " + className)
			};
			return new ManagementObjectCollection(rows.Select(r => new ManagementObject(r)).ToList());
		}
	}

	/// <summary>
	/// Reads the figures from the proc file system.
	/// </summary>
	internal static class ProcFs
	{
		[DllImport("libc")]
		private static extern long sysconf(int name);

		// _SC_CLK_TCK
		private static readonly double ClockTicks = sysconf(2);

		private static readonly object lockObject = new object();

		// CPU ticks and time (uptime seconds) of the previous query, per process and per processor.
		private static Dictionary<uint, (ulong Ticks, double Time)> previousProcess = new Dictionary<uint, (ulong, double)>();

		private static Dictionary<string, (ulong Busy, ulong Total)> previousProcessor = new Dictionary<string, (ulong, ulong)>();

		private static string Root => Environment.GetEnvironmentVariable("WMI_PROC_ROOT") ?? "/proc";

		private static string[] Pids()
		{
			return Directory.GetDirectories(Root).Select(Path.GetFileName).Where(n => n.All(char.IsDigit)).ToArray();
		}

		/// <summary>
		/// The name and the fields after it of /proc/[pid]/stat (fields[0] is the state), or null
		/// when the process has gone.
		/// </summary>
		private static (string Name, string[] Fields)? Stat(string pid)
		{
			try
			{
				string text = File.ReadAllText(Path.Combine(Root, pid, "stat"));
				int open = text.IndexOf('('), close = text.LastIndexOf(')');
				return (text.Substring(open + 1, close - open - 1), text.Substring(close + 2).Split(' '));
			}
			catch (IOException)
			{
				return null;
			}
		}

		private static double Uptime()
		{
			return double.Parse(File.ReadAllText(Path.Combine(Root, "uptime")).Split(' ')[0], CultureInfo.InvariantCulture);
		}

		private static Dictionary<string, ulong> KeyValues(string file)
		{
			var values = new Dictionary<string, ulong>();
			foreach (string line in File.ReadAllLines(Path.Combine(Root, file)))
			{
				string[] parts = line.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length >= 2 && ulong.TryParse(parts[1], out ulong value))
				{
					values[parts[0]] = value;
				}
			}
			return values;
		}

		/// <summary>
		/// What read gives, or the fallback when the file can't be read (the process has gone, or
		/// it is not ours to read).
		/// </summary>
		private static T OrDefault<T>(Func<T> read, T fallback)
		{
			try
			{
				return read();
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				return fallback;
			}
		}

		private static string ReadOrNull(string path)
		{
			return OrDefault(() => File.ReadAllText(path), null);
		}

		internal static List<Dictionary<string, object>> PerfProcesses()
		{
			var rows = new List<Dictionary<string, object>>();
			lock (lockObject)
			{
				double now = Uptime();
				var current = new Dictionary<uint, (ulong, double)>();
				foreach (string pid in Pids())
				{
					var stat = Stat(pid);
					if (stat == null)
					{
						continue;
					}
					string[] f = stat.Value.Fields;
					uint id = uint.Parse(pid);
					ulong ticks = ulong.Parse(f[11]) + ulong.Parse(f[12]);
					if (!previousProcess.TryGetValue(id, out var before))
					{
						before = (0, ulong.Parse(f[19]) / ClockTicks);
					}
					double seconds = now - before.Time;
					ulong percent = seconds > 0 ? (ulong)Math.Round((ticks - Math.Min(ticks, before.Ticks)) / ClockTicks / seconds * 100) : 0;
					current[id] = (ticks, now);
					rows.Add(new Dictionary<string, object> { ["Name"] = stat.Value.Name, ["IDProcess"] = id, ["PercentProcessorTime"] = percent });
				}
				previousProcess = current;
			}
			return rows;
		}

		internal static List<Dictionary<string, object>> PerfSystem()
		{
			// The 4th field of loadavg is "running/total" scheduling entities, i.e. threads.
			string threads = File.ReadAllText(Path.Combine(Root, "loadavg")).Split(' ')[3].Split('/')[1];
			return new List<Dictionary<string, object>>
			{
				new Dictionary<string, object> { ["Processes"] = (uint)Pids().Length, ["Threads"] = uint.Parse(threads) }
			};
		}

		internal static List<Dictionary<string, object>> PerfProcessors()
		{
			var rows = new List<Dictionary<string, object>>();
			lock (lockObject)
			{
				foreach (string line in File.ReadAllLines(Path.Combine(Root, "stat")).Where(l => l.StartsWith("cpu")))
				{
					string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					ulong[] ticks = parts.Skip(1).Take(8).Select(ulong.Parse).ToArray();
					ulong total = ticks.Aggregate(0UL, (a, b) => a + b);
					// idle and iowait
					ulong busy = total - ticks[3] - ticks[4];
					string name = parts[0] == "cpu" ? "_Total" : parts[0].Substring(3);
					previousProcessor.TryGetValue(name, out var before);
					ulong percent = total > before.Total ? (busy - Math.Min(busy, before.Busy)) * 100 / (total - before.Total) : 0;
					previousProcessor[name] = (busy, total);
					rows.Add(new Dictionary<string, object> { ["Name"] = name, ["PercentProcessorTime"] = percent });
				}
			}
			return rows;
		}

		internal static List<Dictionary<string, object>> LogicalDisks()
		{
			// Only fixed drives that are ready are listed here, whereas Win32_LogicalDisk also
			// lists removable, network and optical drives, with Size and FreeSpace null when no
			// medium is present.
			return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => new Dictionary<string, object>
			{
				["DeviceID"] = d.Name,
				["Size"] = (ulong)d.TotalSize,
				["FreeSpace"] = (ulong)d.TotalFreeSpace
			}).ToList();
		}

		internal static List<Dictionary<string, object>> Processes()
		{
			var rows = new List<Dictionary<string, object>>();
			ulong bootTime = KeyValues("stat")["btime"];
			foreach (string pid in Pids())
			{
				var stat = Stat(pid);
				if (stat == null)
				{
					continue;
				}
				string[] f = stat.Value.Fields;
				string dir = Path.Combine(Root, pid);
				var io = OrDefault(() => KeyValues(Path.Combine(pid, "io")), new Dictionary<string, ulong>());
				uint handles = OrDefault(() => (uint)Directory.GetFiles(Path.Combine(dir, "fd")).Length, 0u);
				string executable = OrDefault(() => new FileInfo(Path.Combine(dir, "exe")).LinkTarget, null);
				string commandLine = ReadOrNull(Path.Combine(dir, "cmdline"))?.TrimEnd('\0').Replace('\0', ' ');
				DateTime created = DateTimeOffset.FromUnixTimeSeconds((long)bootTime).LocalDateTime.AddSeconds(ulong.Parse(f[19]) / ClockTicks);
				// OtherOperationCount and OtherTransferCount are always 0 here, whereas WMI
				// reports the process's actual counts of I/O other than reads and writes.
				rows.Add(new Dictionary<string, object>
				{
					["Name"] = stat.Value.Name,
					["ProcessId"] = uint.Parse(pid),
					["ParentProcessId"] = uint.Parse(f[1]),
					["Priority"] = (uint)Math.Max(0, int.Parse(f[15])),
					["CreationDate"] = CimDateTime(created),
					["UserModeTime"] = (ulong)(ulong.Parse(f[11]) / ClockTicks * 10000000),
					["KernelModeTime"] = (ulong)(ulong.Parse(f[12]) / ClockTicks * 10000000),
					["WorkingSetSize"] = ulong.Parse(f[21]) * (ulong)Environment.SystemPageSize,
					["VirtualSize"] = ulong.Parse(f[20]),
					["PageFaults"] = (uint)(ulong.Parse(f[7]) + ulong.Parse(f[9])),
					["ThreadCount"] = uint.Parse(f[17]),
					["HandleCount"] = handles,
					["ReadOperationCount"] = io.GetValueOrDefault("syscr"),
					["ReadTransferCount"] = io.GetValueOrDefault("rchar"),
					["WriteOperationCount"] = io.GetValueOrDefault("syscw"),
					["WriteTransferCount"] = io.GetValueOrDefault("wchar"),
					["OtherOperationCount"] = 0UL,
					["OtherTransferCount"] = 0UL,
					["ExecutablePath"] = executable,
					["CommandLine"] = string.IsNullOrEmpty(commandLine) ? null : commandLine
				});
			}
			return rows;
		}

		internal static List<Dictionary<string, object>> OperatingSystem()
		{
			Dictionary<string, ulong> memory = KeyValues("meminfo");
			string caption = File.ReadAllLines("/etc/os-release").Where(l => l.StartsWith("PRETTY_NAME=")).Select(l => l.Substring(12).Trim('"')).FirstOrDefault() ?? "Linux";
			return new List<Dictionary<string, object>>
			{
				new Dictionary<string, object>
				{
					["CSName"] = Environment.MachineName,
					["Caption"] = caption,
					["TotalVisibleMemorySize"] = memory["MemTotal"],
					["FreePhysicalMemory"] = memory["MemAvailable"],
					["SizeStoredInPagingFiles"] = memory["SwapTotal"],
					["FreeSpaceInPagingFiles"] = memory["SwapFree"],
					["NumberOfProcesses"] = (uint)Pids().Length
				}
			};
		}

		/// <summary>
		/// CIM_DATETIME: yyyyMMddHHmmss.ffffff and the UTC offset in minutes (+MMM).
		/// </summary>
		private static string CimDateTime(DateTime local)
		{
			int offset = (int)TimeZoneInfo.Local.GetUtcOffset(local).TotalMinutes;
			return local.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + (offset < 0 ? "-" : "+") + Math.Abs(offset).ToString("000");
		}

		internal static string OwnerUid(uint pid)
		{
			string status = ReadOrNull(Path.Combine(Root, pid.ToString(), "status"));
			string line = status?.Split('\n').FirstOrDefault(l => l.StartsWith("Uid:"));
			return line?.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)[1];
		}

		internal static string UserName(string uid)
		{
			foreach (string line in File.ReadAllLines("/etc/passwd"))
			{
				string[] parts = line.Split(':');
				if (parts.Length > 2 && parts[2] == uid)
				{
					return parts[0];
				}
			}
			return uid;
		}
	}
}
