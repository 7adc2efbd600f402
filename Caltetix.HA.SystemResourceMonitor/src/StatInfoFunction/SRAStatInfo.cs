/*
 * Appends the newest SYSTEM row to data/hasrm_statinfo.csv and checks configured values against a
 * range. MainLoop is a single step: it writes nothing after SetIsEnd(true), when no row exists, or
 * when the newest row is the one it wrote last. SRAStatInfoMinMaxDefault replaces an out-of-range
 * value with the default and logs a warning.
 */
using System.IO;
using System.Linq;
using Caltetix.HA.MidBase.Util;
using Caltetix.HA.SystemResourceMonitor.CommonFunction;
using Caltetix.HA.SystemResourceMonitor.ConfigurationFunction;
using Dao = Caltetix.HA.SystemResourceMonitor.ConfigurationFunction.Dao;

namespace Caltetix.HA.SystemResourceMonitor.StatInfoFunction
{
    /// <summary>
    /// 推移グラフ情報: 最新のシステム情報を data/hasrm_statinfo.csv に追加する
    /// </summary>
    public class SRAStatInfo
    {
        // 取得間隔（秒）
        public const int INTERVAL_MIN = 10;

        public const int INTERVAL_MAX = 3600;

        public const int INTERVAL_DEFVAL = 60;

        /// <summary>
        /// volatile, so a value set from another thread is seen by the next MainLoop call.
        /// </summary>
        private volatile bool isEnd;

        // 最後に書いた行
        private OSystem lastWritten;

        public void SetIsEnd(bool value)
        {
            isEnd = value;
        }

        /// <summary>
        /// 1回分: 最新の SYSTEM 行をまだ書いていなければ追加する
        /// </summary>
        public void MainLoop()
        {
            if (isEnd)
            {
                return;
            }
            OSystem os = new Dao.OSystem().Enumerate().LastOrDefault();
            if (os == null || os == lastWritten)
            {
                return;
            }
            string dataPath = Path.Combine(Common.GetInstallPath(), "data");
            // Creates the data folder on first use, so the append does not fail on a missing
            // folder.
            Directory.CreateDirectory(dataPath);
            // Columns are collect time, CPU percent, used memory and used swap (both in KB as
            // collected), and process count; each line ends with "\n".
            File.AppendAllText(Path.Combine(dataPath, "hasrm_statinfo.csv"),
                string.Join(",", os.CollectTime, os.CPUUtilization, os.MemoryCurrentSize, os.SwapCurrentSize, os.NumberOfProcesses) + "\n");
            lastWritten = os;
        }
    }

    /// <summary>
    /// 値の範囲チェック。範囲外なら警告して既定値にする
    /// </summary>
    public class SRAStatInfoMinMaxDefault
    {
        private readonly int min;

        private readonly int max;

        private readonly int defaultValue;

        public SRAStatInfoMinMaxDefault(int min, int max, int defaultValue)
        {
            this.min = min;
            this.max = max;
            this.defaultValue = defaultValue;
        }

        /// <summary>
        /// The range is inclusive: with min 10 and max 3600, both 10 and 3600 pass, and 9 becomes
        /// the default 60.
        /// </summary>
        public void CheckValue(ref int value, string name)
        {
            if (value < min || value > max)
            {
                LogUtilCLP.Warn(string.Format(Resource.FailedGetParam, name, "default value (" + defaultValue + ")"));
                value = defaultValue;
            }
        }
    }
}
