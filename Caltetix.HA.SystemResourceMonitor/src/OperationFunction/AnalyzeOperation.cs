/*
 * Checks collected samples against the per-monitor limits in the analyze configuration and reports
 * any breach by throwing AnalyseException, which OperationBase stores in its Exception property
 * instead of letting it escape. AnalyzeOperation first writes the monitor list XML. For each sraw
 * entry it averages CPU and memory over all collects and checks each disk of the newest collect.
 * For each psrw entry it averages CPU and working set per PID of the named process. It replaces
 * the per-monitor flags in the AnalyzeSystemInfo and AnalyzeProcessInfo tables before throwing.
 * DiskAnalyzeOperation writes the disk capacity XML and compares each configured mount point's
 * newest free space with its minimum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Caltetix.HA.SystemResourceMonitor.CommonFunction;
using Caltetix.HA.SystemResourceMonitor.ConfigurationFileFunction;
using Caltetix.HA.SystemResourceMonitor.ConfigurationFunction;
using Caltetix.HA.SystemResourceMonitor.MonitorFunction;
using Dao = Caltetix.HA.SystemResourceMonitor.ConfigurationFunction.Dao;

namespace Caltetix.HA.SystemResourceMonitor.OperationFunction
{
    /// <summary>
    /// 監視リストを出力し、sraw の SYSTEM_LIMIT と psrw の PROCESS_LIMIT を分析する。
    /// 閾値を超えたら AnalyseException を投げる
    /// </summary>
    public class AnalyzeOperation : OperationBase
    {
        /// <summary>
        /// The collects to analyse; each maps a table name to that collect's rows, and the last one
        /// is treated as the newest.
        /// </summary>
        private readonly List<CollectInfo> collects;

        public AnalyzeOperation(List<CollectInfo> collects)
        {
            this.collects = collects;
        }

        protected override void Execute(CancellationToken token)
        {
            // Written before any check, so the XML is produced even when the analysis then throws.
            SRMMonitor.OutputXml(ConfigurationFile.HaSrmConfig.GetValue("OUTPUT_DATA_FILE_PATH"));

            // Keyed "ResourceName:PID", so the same PID under two monitors gives two entries.
            var processResults = new Dictionary<string, AnalyzeResult>();
            var diskResults = new List<AnalyzeResult>();
            // Per-monitor flags, true when that sraw (systemInfo) or psrw (processInfo) entry
            // found a breach.
            var systemInfo = new Dictionary<string, bool>();
            var processInfo = new Dictionary<string, bool>();
            bool systemResult = false;
            // Every collect must hold a SYSTEM table, or the indexer throws KeyNotFoundException.
            var systems = collects.SelectMany(c => c.Collects[TableName.SYSTEM.ToString()]).Cast<OSystem>().ToList();

            foreach (HaSrmAnalyze config in ConfigurationFile.HaSrmAnalyzeConfigList)
            {
                // Checked once per config entry, so an entry already started runs to its end.
                token.ThrowIfCancellationRequested();
                if (config.Type == "sraw")
                {
                    Dictionary<string, string> limits = config.GetValue("SYSTEM_LIMIT").Limits;
                    // CPU・MEMORY は全収集の平均
                    bool error = Exceeds(limits, "CPU", systems.Select(os => (double)os.CPUUtilization)) != null;
                    // Samples with TotalVisibleMemorySize 0 are dropped to avoid dividing by zero;
                    // e.g. 6,000,000 KB used of 8,000,000 gives 75 percent.
                    error |= Exceeds(limits, "MEMORY", systems.Where(os => os.TotalVisibleMemorySize > 0)
                        .Select(os => os.MemoryCurrentSize * 100.0 / os.TotalVisibleMemorySize)) != null;
                    // systemResult becomes true if any sraw entry passed CPU or MEMORY; disk
                    // breaches set only diskResults and this entry's flag.
                    systemResult |= error;
                    // DISK は最新の収集の論理ディスクごと
                    if (collects.Count > 0)
                    {
                        // Only the newest collect's disks are checked, and disks with Size 0 are
                        // skipped; e.g. Size 100 GB with 20 GB free gives 80 percent used.
                        foreach (Disk disk in collects.Last().Collects[TableName.DISK.ToString()].Cast<Disk>().Where(d => d.Size > 0))
                        {
                            AnalyzeResult result = Exceeds(limits, "DISK", new[] { (disk.Size - disk.FreeSpace) * 100.0 / disk.Size });
                            if (result != null)
                            {
                                result.ResourceName = config.ResourceName;
                                diskResults.Add(result);
                                error = true;
                            }
                        }
                    }
                    // The flag includes disk breaches; a later entry with the same ResourceName
                    // overwrites it.
                    systemInfo[config.ResourceName] = error;
                }
                else if (config.Type == "psrw")
                {
                    Dictionary<string, string> limits = config.GetValue("PROCESS_LIMIT").Limits;
                    // Without a NAME limit, name stays null, so only processes whose Name is null
                    // match.
                    limits.TryGetValue("NAME", out string name);
                    var processes = collects.SelectMany(c => c.Collects[TableName.PROCESS.ToString()]).Cast<Process>().Where(p => p.Name == name).ToList();
                    // プロセスごとに、現れた収集の平均
                    foreach (var samePid in processes.GroupBy(p => p.ProcessId))
                    {
                        // CPU is tried first and MEMORY only when CPU is within its limit, so a
                        // process over both reports CPU alone. Each PID is averaged over the
                        // collects it appears in; e.g. CPU 30, 60 and 90 give 60, over a limit of
                        // 50.
                        AnalyzeResult result = Exceeds(limits, "CPU", samePid.Select(p => (double)p.CPUUtilization))
                            ?? Exceeds(limits, "MEMORY", samePid.Select(p => p.WorkingSetSize / 1024.0));
                        if (result != null)
                        {
                            result.ResourceName = config.ResourceName;
                            result.Pid = samePid.Key;
                            // A second config entry with the same ResourceName overwrites the
                            // result for the same PID.
                            processResults[config.ResourceName + ":" + samePid.Key] = result;
                        }
                    }
                    // True when any stored result carries this ResourceName, including results
                    // from an earlier entry with the same name.
                    processInfo[config.ResourceName] = processResults.Values.Any(r => r.ResourceName == config.ResourceName);
                }
            }

            // Both flag tables are written before the throw, so they are updated whether or not a
            // limit was passed.
            new Dao.AnalyzeSystemInfo().Replace(systemInfo);
            new Dao.AnalyzeProcessInfo().Replace(processInfo);
            if (processResults.Count > 0 || systemResult || diskResults.Count > 0)
            {
                // The disk-capacity list is left empty here; DiskAnalyzeOperation reports
                // capacity.
                throw new AnalyseException(processResults, systemResult, diskResults, new List<AnalyzeResult>());
            }
        }

        /// <summary>
        /// 値の平均が閾値を超えていれば結果。閾値がない、または値がなければ null
        /// </summary>
        internal static AnalyzeResult Exceeds(Dictionary<string, string> limits, string key, IEnumerable<double> values)
        {
            // Null when the key has no limit or there are no values. Any() and Average() each
            // enumerate values, so a lazy query runs twice.
            if (!limits.TryGetValue(key, out string limitText) || !values.Any())
            {
                return null;
            }
            // Parsed with the invariant culture, so "80.5" means 80.5 on every system; text that
            // is not a number throws FormatException out of Execute.
            double limit = double.Parse(limitText, CultureInfo.InvariantCulture);
            double value = values.Average();
            // Strictly greater: an average equal to the limit is no breach; e.g. limit 80 with
            // values 70 and 90 gives 80, and so null.
            return value > limit ? new AnalyzeResult { Key = key, Value = value, Limit = limit } : null;
        }
    }

    /// <summary>
    /// ディスク容量リストを出力し、sraw の DISK_CAPACITY（マウントポイント=最低空き MB）を分析する
    /// </summary>
    public class DiskAnalyzeOperation : OperationBase
    {
        private readonly List<CollectInfo> collects;

        public DiskAnalyzeOperation(List<CollectInfo> collects)
        {
            this.collects = collects;
        }

        protected override void Execute(CancellationToken token)
        {
            // Written before any check, so the XML exists even when a limit is then reported.
            SRMMonitor.OutputXmlDiskCapacity(ConfigurationFile.HaSrmConfig.GetValue("OUTPUT_DATA_FILE_PATH"));

            var results = new List<AnalyzeResult>();
            // Capacity limits come from the DISK_CAPACITY of sraw entries, each mapping a mount
            // point to a minimum free space in MB.
            foreach (HaSrmAnalyze config in ConfigurationFile.HaSrmAnalyzeConfigList.Where(a => a.Type == "sraw"))
            {
                foreach (var limit in config.GetValue("DISK_CAPACITY").Limits)
                {
                    // そのマウントポイントの最新の行
                    DiskMonCapacity disk = collects.SelectMany(c => c.Collects[TableNameDiskCapacity.DISKMONCAPACITY.ToString()])
                        .Cast<DiskMonCapacity>().LastOrDefault(d => d.DriveLetter == limit.Key);
                    // e.g. "500" gives 500 × 1024 × 1024 = 524,288,000 bytes; a drive with 400 MB
                    // free is reported with Value 400 and Limit 500.
                    double limitMB = double.Parse(limit.Value, CultureInfo.InvariantCulture);
                    // A mount point with no row, or a drive that was not ready (Status false), is
                    // skipped rather than reported.
                    if (disk != null && disk.Status && disk.AvailableFreeSpace < limitMB * 1024 * 1024)
                    {
                        results.Add(new AnalyzeResult { ResourceName = config.ResourceName, Key = limit.Key, Value = disk.AvailableFreeSpace / 1024.0 / 1024.0, Limit = limitMB });
                    }
                }
            }
            if (results.Count > 0)
            {
                // Only the capacity list is filled; the other lists are empty and the system flag
                // is false.
                throw new AnalyseException(new Dictionary<string, AnalyzeResult>(), false, new List<AnalyzeResult>(), results);
            }
        }
    }
}
