/*
 * Declares the row types that collection fills and analysis reads, the names of the collected
 * tables and WMI classes, and the per-class WMI error record. Each row type derives from
 * TableBase, which adds nothing to ITable, so CollectInfo can hold rows of any table in one
 * List<ITable>. The row types are plain property bags with no checks; units and formats are set by
 * whoever fills them, as noted per field.
 */
namespace Caltetix.HA.SystemResourceMonitor.ConfigurationFunction
{
    /// <summary>
    /// 収集テーブルの行
    /// </summary>
    public interface ITable
    {
    }

    public abstract class TableBase : ITable
    {
    }

    /// <summary>
    /// 収集情報のテーブル名
    /// </summary>
    public enum TableName
    {
        PROCESS,
        SYSTEM,
        PERFPROC,
        PERFOS,
        PERFCPU,
        DISK
    }

    public enum TableNameDiskCapacity
    {
        DISKMONCAPACITY
    }

    /// <summary>
    /// 収集する WMI クラス（収集順: 後の2つは前のテーブルを読む）
    /// </summary>
    public enum CollectCoreWmiName
    {
        /// <summary>
        /// Members keep the default values 0 to 5 in declaration order. Reordering them changes
        /// both their numbers and any order derived from iterating the enum.
        /// </summary>
        Win32_PerfFormattedData_PerfProc_Process,
        Win32_PerfFormattedData_PerfOS_System,
        Win32_PerfFormattedData_PerfOS_Processor,
        Win32_LogicalDisk,
        Win32_Process,
        Win32_OperatingSystem
    }

    /// <summary>
    /// プロセス情報（Win32_Process）
    /// </summary>
    public class Process : TableBase
    {
        public string Name { get; set; }
        public uint ProcessId { get; set; }
        public uint ParentProcessId { get; set; }
        public uint Priority { get; set; }
        // CIM_DATETIME
        public string CreationDate { get; set; }
        public int SameNameProcCount { get; set; }
        public ulong CPUUtilization { get; set; }
        public ulong UserModeTime { get; set; }
        public ulong KernelModeTime { get; set; }
        // バイト
        public ulong WorkingSetSize { get; set; }
        public ulong VirtualSize { get; set; }
        public uint PageFaults { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public uint ThreadCount { get; set; }
        public uint HandleCount { get; set; }
        public ulong OtherOperationCount { get; set; }
        public ulong OtherTransferCount { get; set; }
        public ulong ReadOperationCount { get; set; }
        public ulong ReadTransferCount { get; set; }
        public ulong WriteOperationCount { get; set; }
        public ulong WriteTransferCount { get; set; }
        public string ProcessFullName { get; set; }
        // 先頭の空白を含む
        public string ProcessArgument { get; set; }
    }

    /// <summary>
    /// システム情報（Win32_OperatingSystem ほか）。サイズは KB
    /// </summary>
    public class OSystem : TableBase
    {
        // Unix 秒
        public string TickTime { get; set; }
        // yyyy/MM/dd HH:mm:ss
        public string CollectTime { get; set; }
        public string CSName { get; set; }
        public string Caption { get; set; }
        public int CPUCount { get; set; }
        public ulong CPUUtilization { get; set; }
        public ulong TotalVisibleMemorySize { get; set; }
        public ulong MemoryCurrentSize { get; set; }
        public ulong SizeStoredInPagingFiles { get; set; }
        public ulong SwapCurrentSize { get; set; }
        public uint ThreadCurrentCount { get; set; }
        public ulong FileCurrentCount { get; set; }
        public uint NumberOfProcesses { get; set; }
    }

    public class PerfProcProcess : TableBase
    {
        public uint IDProcess { get; set; }
        public ulong PercentProcessorTime { get; set; }
    }

    public class PerfOSSystem : TableBase
    {
        public uint Processes { get; set; }
        public uint Threads { get; set; }
    }

    public class PerfOSProcessor : TableBase
    {
        // _Total を含む
        public string Name { get; set; }
        /// <summary>
        /// For the _Total instance this is the figure over all processors; the other instances are
        /// single processors.
        /// </summary>
        public ulong PercentProcessorTime { get; set; }
    }

    public class Disk : TableBase
    {
        /// <summary>
        /// Win32_LogicalDisk reports Size and FreeSpace in bytes.
        /// </summary>
        public string DeviceID { get; set; }
        public ulong Size { get; set; }
        public ulong FreeSpace { get; set; }
    }

    /// <summary>
    /// ディスク容量（DriveInfo）。サイズはバイト
    /// </summary>
    public class DiskMonCapacity : TableBase
    {
        public string DriveLetter { get; set; }
        // IsReady
        public bool Status { get; set; }
        /// <summary>
        /// In DriveInfo, AvailableFreeSpace counts disk quotas for the current user while
        /// TotalFreeSpace does not. All three sizes throw IOException when the drive is not ready.
        /// </summary>
        public long AvailableFreeSpace { get; set; }
        public long TotalFreeSpace { get; set; }
        public long TotalSize { get; set; }
    }

    /// <summary>
    /// WMI クラスごとのエラー情報
    /// </summary>
    public class WMIErr
    {
        /// <summary>
        /// This is the key under which Dao.WMIErr stores the record, and Update overwrites an
        /// earlier record with the same name.
        /// </summary>
        public string WmiClassName { get; set; }
        /// <summary>
        /// It is created with the record and never replaced, so its flags are changed in place.
        /// </summary>
        public ErrSituation ErrSituation { get; } = new ErrSituation();
        // 連続して失敗した回数
        public int WmiErrCount { get; set; }
        // クラス自体がない
        public bool EndFlag { get; set; }
    }

    public class ErrSituation
    {
        public bool OldErrorFlag { get; set; }
        public bool ErrorFlag { get; set; }
    }
}
