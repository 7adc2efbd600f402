/*
 * Static helpers shared across the monitor: the install folder, per-monitor background flags kept
 * on the HaSrmAnalyze entries that ConfigurationFile loads, cached host and OS names, and starting
 * a script process. The background readers and setters here take one lock, so a flag change is
 * seen whole by these lookups; GetRscType reads without it. GetOsInfo must run before GetHostName
 * and GetOsName return anything but null.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using Caltetix.HA.MidBase.Core;
using Caltetix.HA.SystemResourceMonitor.ConfigurationFileFunction;

namespace Caltetix.HA.SystemResourceMonitor.CommonFunction
{
    /// <summary>
    /// 共通処理: インストールフォルダ、監視のバックグラウンド（収集のみ）状態、OS 情報、スクリプト実行
    /// </summary>
    public static class Common
    {
        // バックグラウンド状態の排他用
        private static readonly object lockObject = new object();

        private static string hostName;

        private static string osName;

        /// <summary>
        /// インストールフォルダ
        /// </summary>
        public static string GetInstallPath()
        {
            return Configuration.InstallPath;
        }

        /// <summary>
        /// 監視名 → バックグラウンド中か（SGファイルの順）
        /// </summary>
        public static Dictionary<string, bool> GetIsBackGroundDict()
        {
            lock (lockObject)
            {
                // ToDictionary throws on a repeated monitor name, as Monitor expects.
                return ConfigurationFile.HaSrmAnalyzeConfigList.ToDictionary(a => a.ResourceName, a => a.IsBackGround);
            }
        }

        /// <summary>
        /// 監視の種別（sraw / psrw）。未知の監視は null
        /// </summary>
        public static string GetRscType(string monname)
        {
            return ConfigurationFile.GetHaSrmAnalyzeByResourceName(monname)?.Type;
        }

        public static bool IsBackGroundByMonname(string monname)
        {
            lock (lockObject)
            {
                // An unknown monitor name counts as being in the background.
                return ConfigurationFile.GetHaSrmAnalyzeByResourceName(monname)?.IsBackGround ?? true;
            }
        }

        /// <summary>
        /// その種別の監視がどれもバックグラウンドから出ていなければ true
        /// </summary>
        public static bool IsBackGroundByRscType(string rscType)
        {
            lock (lockObject)
            {
                // Monitors of other types are ignored, and a type with no monitors at all yields
                // true. For example, one sraw monitor out of the background makes the result false
                // for sraw, while psrw is unaffected.
                return ConfigurationFile.HaSrmAnalyzeConfigList.All(a => a.Type != rscType || a.IsBackGround);
            }
        }

        /// <summary>
        /// バックグラウンドにする。既知の監視なら true
        /// </summary>
        public static bool BackGroundOn(string monname)
        {
            return SetBackGround(monname, true);
        }

        /// <summary>
        /// バックグラウンドを解除する。既知の監視なら true
        /// </summary>
        public static bool BackGroundOff(string monname)
        {
            return SetBackGround(monname, false);
        }

        private static bool SetBackGround(string monname, bool isBackGround)
        {
            lock (lockObject)
            {
                HaSrmAnalyze analyze = ConfigurationFile.GetHaSrmAnalyzeByResourceName(monname);
                if (analyze == null)
                {
                    // Nothing is created for an unknown name, so the flag can only be set on
                    // monitors read from the SG file. A later ConfigurationFile.Read brings fresh
                    // entries back to the background state.
                    return false;
                }
                analyze.IsBackGround = isBackGround;
                return true;
            }
        }

        /// <summary>
        /// ホスト名と OS 名を Win32_OperatingSystem から一度だけ取得する
        /// </summary>
        public static void GetOsInfo()
        {
            // The cache check is not locked. If the query returns no object, hostName stays null
            // and the next call queries again; if it returns several, the last one wins.
            if (hostName != null)
            {
                return;
            }
            foreach (ManagementObject os in new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem").Get())
            {
                osName = (string)os["Caption"];
                hostName = (string)os["CSName"];
            }
        }

        public static string GetHostName()
        {
            return hostName;
        }

        public static string GetOsName()
        {
            return osName;
        }

        /// <summary>
        /// スクリプトを起動する
        /// </summary>
        public static Process ExecCmd(string cmdpath, string args)
        {
            // With UseShellExecute off, the path is started directly as an executable rather than
            // through a file association, and the caller owns the returned Process.
            return Process.Start(new ProcessStartInfo(cmdpath, args) { UseShellExecute = false });
        }
    }
}
