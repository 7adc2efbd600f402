/*
 * Loads the settings file and the SG file from the etc folder under the install path and keeps
 * both as static state that the rest of the monitor queries. Read must run before lookups return
 * anything; until then the monitor list is empty and HaSrmConfig is null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Caltetix.HA.SystemResourceMonitor.CommonFunction;

namespace Caltetix.HA.SystemResourceMonitor.ConfigurationFileFunction
{
    /// <summary>
    /// 設定ファイル（etc/hasrm.conf）と SG ファイル（etc/hasrm_sg.conf）の読み込み
    /// </summary>
    public static class ConfigurationFile
    {
        public static HaSrmConfig HaSrmConfig { get; private set; }

        /// <summary>
        /// 監視リソース（SG ファイルの順）
        /// </summary>
        public static List<HaSrmAnalyze> HaSrmAnalyzeConfigList { get; private set; } = new List<HaSrmAnalyze>();

        public static void Read()
        {
            string etcPath = Path.Combine(Common.GetInstallPath(), "etc");
            // hasrm.conf is read and stored before the SG file. Its read errors therefore escape
            // unwrapped, and a failing SG file leaves the new settings next to the old monitor
            // list.
            HaSrmConfig = HaSrmConfig.Parse(File.ReadAllLines(Path.Combine(etcPath, "hasrm.conf")));
            string[] sgLines;
            try
            {
                sgLines = File.ReadAllLines(Path.Combine(etcPath, "hasrm_sg.conf"));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new SGFileReadException(ex.Message, ex);
            }
            // Each read builds new monitor entries, so background flags set earlier go back to
            // true.
            HaSrmAnalyzeConfigList = HaSrmAnalyze.Parse(sgLines);
        }

        /// <summary>
        /// その種別（sraw / psrw）の監視名
        /// </summary>
        public static List<string> GetResourceListByConfiguration(string rscType)
        {
            return HaSrmAnalyzeConfigList.Where(a => a.Type == rscType).Select(a => a.ResourceName).ToList();
        }

        public static HaSrmAnalyze GetHaSrmAnalyzeByResourceName(string resourceName)
        {
            // Names compare case-sensitively, the first match wins, and null means the name is
            // unknown.
            return HaSrmAnalyzeConfigList.FirstOrDefault(a => a.ResourceName == resourceName);
        }
    }

    /// <summary>
    /// SG ファイルを読めなかった
    /// </summary>
    public class SGFileReadException : Exception
    {
        public SGFileReadException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
