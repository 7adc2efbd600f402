/*
 * Keeps the collected tables, WMI error records and analysis results in static in-memory stores.
 * Because the stores are static, any instance, even one created for a single call, reads and
 * writes the same data, and a generic base gives each row type or TSelf its own store and lock.
 * Readers get copied lists, while writers hand over whole replacements.
 */
using System.Collections.Generic;
using System.Linq;

namespace Caltetix.HA.SystemResourceMonitor.ConfigurationFunction.Dao
{
    /// <summary>
    /// テーブルの行をメモリに持つ。すべてのインスタンスで共有し、ロックで守る
    /// </summary>
    public abstract class DaoBase<T>
    {
        private static readonly object lockObject = new object();

        /// <summary>
        /// This is static in a generic class, so each T, such as Process or Disk, has its own rows
        /// and lock.
        /// </summary>
        private static List<T> rows = new List<T>();

        public List<T> Enumerate()
        {
            lock (lockObject)
            {
                // The list is copied, so a later Replace does not change it, but its rows are the
                // stored objects.
                return new List<T>(rows);
            }
        }

        /// <summary>
        /// テーブルの行を置き換える
        /// </summary>
        public void Replace(List<T> newRows)
        {
            lock (lockObject)
            {
                // The given list is kept as is, so the caller must not change it afterwards.
                rows = newRows;
            }
        }
    }

    public class Process : DaoBase<ConfigurationFunction.Process>
    {
    }

    public class OSystem : DaoBase<ConfigurationFunction.OSystem>
    {
    }

    public class PerfProcProcess : DaoBase<ConfigurationFunction.PerfProcProcess>
    {
    }

    public class PerfOSSystem : DaoBase<ConfigurationFunction.PerfOSSystem>
    {
    }

    public class PerfOSProcessor : DaoBase<ConfigurationFunction.PerfOSProcessor>
    {
    }

    public class Disk : DaoBase<ConfigurationFunction.Disk>
    {
    }

    public class DiskMonCapacity : DaoBase<ConfigurationFunction.DiskMonCapacity>
    {
    }

    /// <summary>
    /// WMI クラス名 → エラー情報
    /// </summary>
    public class WMIErr
    {
        private static readonly object lockObject = new object();

        private static readonly Dictionary<string, ConfigurationFunction.WMIErr> records = new Dictionary<string, ConfigurationFunction.WMIErr>();

        /// <summary>
        /// 新しい記録にする（エラーなし）。保存は Update で
        /// </summary>
        public void Create(ConfigurationFunction.WMIErr wmiErr)
        {
            // A record marked here reaches other callers only after Update.
            wmiErr.WmiErrCount = 0;
            wmiErr.EndFlag = false;
        }

        public void Update(ConfigurationFunction.WMIErr wmiErr)
        {
            lock (lockObject)
            {
                records[wmiErr.WmiClassName] = wmiErr;
            }
        }

        /// <summary>
        /// 記録。なければエラーなしの新しい記録
        /// </summary>
        public ConfigurationFunction.WMIErr Read(string wmiClassName)
        {
            lock (lockObject)
            {
                // A stored record is returned as the same object, so changes to it show up in
                // later reads even before Update.
                return records.TryGetValue(wmiClassName, out var wmiErr) ? wmiErr : new ConfigurationFunction.WMIErr { WmiClassName = wmiClassName };
            }
        }
    }

    /// <summary>
    /// 最後の分析の結果: 監視名 → 異常か。TSelf ごとに別の記録
    /// </summary>
    public abstract class AnalyzeInfoBase<TSelf>
    {
        private static readonly object lockObject = new object();

        private static Dictionary<string, bool> resources = new Dictionary<string, bool>();

        /// <summary>
        /// 前回の分析結果を置き換える
        /// </summary>
        public void Replace(Dictionary<string, bool> analyzed)
        {
            lock (lockObject)
            {
                resources = analyzed;
            }
        }

        /// <summary>
        /// 分析した監視名
        /// </summary>
        public List<string> GetResourceList()
        {
            lock (lockObject)
            {
                return resources.Keys.ToList();
            }
        }

        /// <summary>
        /// 異常の監視名
        /// </summary>
        public List<string> GetErrorResourceList()
        {
            lock (lockObject)
            {
                // With {a: true, b: false} this returns [a], while GetResourceList returns both
                // names.
                return resources.Where(r => r.Value).Select(r => r.Key).ToList();
            }
        }
    }

    public class AnalyzeSystemInfo : AnalyzeInfoBase<AnalyzeSystemInfo>
    {
    }

    public class AnalyzeProcessInfo : AnalyzeInfoBase<AnalyzeProcessInfo>
    {
    }
}
