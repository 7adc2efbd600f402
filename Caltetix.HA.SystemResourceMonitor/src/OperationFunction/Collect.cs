/*
 * Gathers raw figures into the monitor's tables. WMICollect runs one WMI query and maps the rows
 * into the table for its class, and DiskCapacityCollect reads fixed drives through DriveInfo.
 * WMICollect reads the class's WMIErr state before the query and writes it back on success,
 * failure and cancellation alike. The Win32_Process and Win32_OperatingSystem mappings also read
 * tables filled by other collectors (PerfProcProcess, PerfOSProcessor, PerfOSSystem and, for the
 * OS, Process), so they use whatever those tables hold when they run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using Caltetix.HA.SystemResourceMonitor.ConfigurationFunction;
using Dao = Caltetix.HA.SystemResourceMonitor.ConfigurationFunction.Dao;

namespace Caltetix.HA.SystemResourceMonitor.OperationFunction
{
    /// <summary>
    /// WMI クラス1つを収集し、そのテーブルの行を置き換える。失敗は WMIErr に記録する
    /// </summary>
    public class WMICollect : OperationBase
    {
        /// <summary>
        /// Its enum name is used verbatim as the WQL class name.
        /// </summary>
        private readonly CollectCoreWmiName wmiName;

        public WMICollect(CollectCoreWmiName wmiName)
        {
            this.wmiName = wmiName;
        }

        protected override void Execute(CancellationToken token)
        {
            var daoWMIErr = new Dao.WMIErr();
            WMIErr wmiErr = daoWMIErr.Read(wmiName.ToString());
            // OldErrorFlag keeps the previous run's outcome, and ErrorFlag is then set to this
            // run's.
            wmiErr.ErrSituation.OldErrorFlag = wmiErr.ErrSituation.ErrorFlag;
            try
            {
                // ToList runs the enumeration, so query errors surface inside this try.
                List<ManagementObject> objects = new ManagementObjectSearcher("SELECT * FROM " + wmiName).Get().ToList();
                // Checked after the query and before storing: a cancelled run stores no rows and,
                // as OperationCanceledException reaches the catch, counts as an error.
                token.ThrowIfCancellationRequested();
                Store(objects);
                wmiErr.ErrSituation.ErrorFlag = false;
                wmiErr.WmiErrCount = 0;
            }
            catch (Exception ex)
            {
                wmiErr.ErrSituation.ErrorFlag = true;
                // Consecutive failures accumulate; e.g. three failed runs then a success give 1,
                // 2, 3, then 0.
                wmiErr.WmiErrCount++;
                // クラス自体がない
                if (ex is ManagementException managementEx && managementEx.ErrorCode == ManagementStatus.InvalidClass)
                {
                    // Set only when the class itself is missing; this method never clears it.
                    wmiErr.EndFlag = true;
                }
                // Rethrown so OperationBase records it; the finally block saves the error state
                // first.
                throw;
            }
            finally
            {
                daoWMIErr.Update(wmiErr);
            }
        }

        /// <summary>
        /// The casts expect WMI's CLR types (uint32 as uint, uint64 as ulong); a null or
        /// differently typed property throws, and the run counts as a WMI error.
        /// </summary>
        private void Store(List<ManagementObject> objects)
        {
            // An enum value with no case stores nothing.
            switch (wmiName)
            {
                case CollectCoreWmiName.Win32_PerfFormattedData_PerfProc_Process:
                    new Dao.PerfProcProcess().Replace(objects.Select(mo => new PerfProcProcess
                    {
                        IDProcess = (uint)mo["IDProcess"],
                        PercentProcessorTime = (ulong)mo["PercentProcessorTime"]
                    }).ToList());
                    break;

                case CollectCoreWmiName.Win32_PerfFormattedData_PerfOS_System:
                    new Dao.PerfOSSystem().Replace(objects.Select(mo => new PerfOSSystem
                    {
                        Processes = (uint)mo["Processes"],
                        Threads = (uint)mo["Threads"]
                    }).ToList());
                    break;

                case CollectCoreWmiName.Win32_PerfFormattedData_PerfOS_Processor:
                    new Dao.PerfOSProcessor().Replace(objects.Select(mo => new PerfOSProcessor
                    {
                        Name = (string)mo["Name"],
                        PercentProcessorTime = (ulong)mo["PercentProcessorTime"]
                    }).ToList());
                    break;

                case CollectCoreWmiName.Win32_LogicalDisk:
                    new Dao.Disk().Replace(objects.Select(mo => new Disk
                    {
                        DeviceID = (string)mo["DeviceID"],
                        Size = (ulong)mo["Size"],
                        FreeSpace = (ulong)mo["FreeSpace"]
                    }).ToList());
                    break;

                case CollectCoreWmiName.Win32_Process:
                    StoreProcesses(objects);
                    break;

                case CollectCoreWmiName.Win32_OperatingSystem:
                    StoreOperatingSystem(objects);
                    break;
            }
        }

        /// <summary>
        /// CPU comes from the stored PerfProcProcess rows, so it reflects the last perf query
        /// stored; a PID without a perf row gets 0.
        /// </summary>
        private static void StoreProcesses(List<ManagementObject> objects)
        {
            // CPU 使用率は PERFPROC からプロセス ID で取る
            var cpu = new Dictionary<uint, ulong>();
            foreach (var perf in new Dao.PerfProcProcess().Enumerate())
            {
                cpu[perf.IDProcess] = perf.PercentProcessorTime;
            }
            var processes = new List<Process>();
            foreach (ManagementObject mo in objects)
            {
                var name = (string)mo["Name"];
                var commandLine = (string)mo["CommandLine"] ?? "";
                // 実行ファイルの後の引数（先頭の空白を含む）
                int end = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) + 1 : commandLine.IndexOf(' ');
                // InvokeMethod fills these arrays: the SID into sid[0], the user and domain into
                // owner[0] and owner[1]. The return codes are not read, and a slot left null
                // becomes an empty string below.
                var sid = new object[1];
                var owner = new object[2];
                mo.InvokeMethod("GetOwnerSid", sid);
                mo.InvokeMethod("GetOwner", owner);
                // ProcessFullName falls back to Name when ExecutablePath is null.
                processes.Add(new Process
                {
                    Name = name,
                    ProcessId = (uint)mo["ProcessId"],
                    ParentProcessId = (uint)mo["ParentProcessId"],
                    Priority = (uint)mo["Priority"],
                    CreationDate = (string)mo["CreationDate"] ?? "",
                    CPUUtilization = cpu.GetValueOrDefault((uint)mo["ProcessId"]),
                    UserModeTime = (ulong)mo["UserModeTime"],
                    KernelModeTime = (ulong)mo["KernelModeTime"],
                    WorkingSetSize = (ulong)mo["WorkingSetSize"],
                    VirtualSize = (ulong)mo["VirtualSize"],
                    PageFaults = (uint)mo["PageFaults"],
                    UserId = (string)sid[0] ?? "",
                    UserName = (string)owner[0] ?? "",
                    ThreadCount = (uint)mo["ThreadCount"],
                    HandleCount = (uint)mo["HandleCount"],
                    OtherOperationCount = (ulong)mo["OtherOperationCount"],
                    OtherTransferCount = (ulong)mo["OtherTransferCount"],
                    ReadOperationCount = (ulong)mo["ReadOperationCount"],
                    ReadTransferCount = (ulong)mo["ReadTransferCount"],
                    WriteOperationCount = (ulong)mo["WriteOperationCount"],
                    WriteTransferCount = (ulong)mo["WriteTransferCount"],
                    ProcessFullName = (string)mo["ExecutablePath"] ?? name,
                    ProcessArgument = end <= 0 ? "" : commandLine.Substring(end)
                });
            }
            // Counted once the list is complete, so each process sees the full count; e.g. three
            // svc.exe processes each get 3.
            foreach (var process in processes)
            {
                process.SameNameProcCount = processes.Count(p => p.Name == process.Name);
            }
            new Dao.Process().Replace(processes);
        }

        private static void StoreOperatingSystem(List<ManagementObject> objects)
        {
            // One timestamp per run, shared by TickTime (Unix seconds) and CollectTime (local
            // text).
            var now = DateTime.Now;
            var processors = new Dao.PerfOSProcessor().Enumerate();
            // Threads from the first PerfOSSystem row, or 0 when there is none.
            var threads = new Dao.PerfOSSystem().Enumerate().FirstOrDefault()?.Threads ?? 0;
            // Sum has no uint overload, so handle counts are widened to long and the total cast to
            // ulong.
            var handles = (ulong)new Dao.Process().Enumerate().Sum(p => (long)p.HandleCount);
            var systems = new List<OSystem>();
            foreach (ManagementObject mo in objects)
            {
                // Memory and swap used are totals minus free, in KB as WMI reports them; e.g.
                // 8,000,000 − 2,000,000 = 6,000,000 KB.
                var total = (ulong)mo["TotalVisibleMemorySize"];
                var swap = (ulong)mo["SizeStoredInPagingFiles"];
                // CPUCount counts processor rows other than "_Total"; CPUUtilization comes from
                // the "_Total" row, or 0 when it is absent.
                systems.Add(new OSystem
                {
                    TickTime = new DateTimeOffset(now).ToUnixTimeSeconds().ToString(),
                    CollectTime = now.ToString("yyyy/MM/dd HH:mm:ss"),
                    CSName = (string)mo["CSName"],
                    Caption = (string)mo["Caption"],
                    CPUCount = processors.Count(p => p.Name != "_Total"),
                    CPUUtilization = processors.FirstOrDefault(p => p.Name == "_Total")?.PercentProcessorTime ?? 0,
                    TotalVisibleMemorySize = total,
                    MemoryCurrentSize = total - (ulong)mo["FreePhysicalMemory"],
                    SizeStoredInPagingFiles = swap,
                    SwapCurrentSize = swap - (ulong)mo["FreeSpaceInPagingFiles"],
                    ThreadCurrentCount = threads,
                    FileCurrentCount = handles,
                    NumberOfProcesses = (uint)mo["NumberOfProcesses"]
                });
            }
            new Dao.OSystem().Replace(systems);
        }
    }

    /// <summary>
    /// ディスク容量の収集（DriveInfo の固定ドライブ）
    /// </summary>
    public class DiskCapacityCollect : OperationBase, IDiskCollect
    {
        /// <summary>
        /// A drive that is not ready keeps a row with Status false and zero sizes, which
        /// DiskAnalyzeOperation skips. DriveLetter is the drive's Name, which DISK_CAPACITY keys
        /// must match exactly, case included.
        /// </summary>
        protected override void Execute(CancellationToken token)
        {
            new Dao.DiskMonCapacity().Replace(DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed).Select(d => new DiskMonCapacity
            {
                DriveLetter = d.Name,
                Status = d.IsReady,
                AvailableFreeSpace = d.IsReady ? d.AvailableFreeSpace : 0,
                TotalFreeSpace = d.IsReady ? d.TotalFreeSpace : 0,
                TotalSize = d.IsReady ? d.TotalSize : 0
            }).ToList());
        }
    }
}
