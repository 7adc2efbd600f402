/*
 * Runs the configured action scripts for one monitor after analysis, one script at a time. Execute
 * turns the analysis results into a yes or no per threshold section, then looks up each flagged
 * section's SCRIPT_EXEC and waits for each script before starting the next.
 */
using System.Collections.Generic;
using System.Threading;
using Caltetix.HA.MidBase.Util;
using Caltetix.HA.SystemResourceMonitor.CommonFunction;
using Caltetix.HA.SystemResourceMonitor.ConfigurationFileFunction;
using Dao = Caltetix.HA.SystemResourceMonitor.ConfigurationFunction.Dao;

namespace Caltetix.HA.SystemResourceMonitor.OperationFunction
{
    /// <summary>
    /// 監視リソースの閾値セクションのうち、そのリソースの結果があるものの SCRIPT_EXEC を
    /// "action セクション リソース" で実行し、終わるまで待つ（30 秒で強制終了）
    /// </summary>
    public class ActionOperation : OperationBase
    {
        /// <summary>
        /// Milliseconds, as Process.WaitForExit expects.
        /// </summary>
        private const int ScriptTimeOut = 30000;

        private readonly List<AnalyzeResult> processResults;

        private readonly bool systemResult;

        private readonly List<AnalyzeResult> diskResults;

        private readonly List<AnalyzeResult> diskCapacityResults;

        private readonly HaSrmAnalyze config;

        public ActionOperation(List<AnalyzeResult> processResults, bool systemResult, List<AnalyzeResult> diskResults,
            List<AnalyzeResult> diskCapacityResults, HaSrmAnalyze config)
        {
            this.processResults = processResults;
            this.systemResult = systemResult;
            this.diskResults = diskResults;
            this.diskCapacityResults = diskCapacityResults;
            this.config = config;
        }

        protected override void Execute(CancellationToken token)
        {
            string name = config.ResourceName;
            // CPU・MEMORY の結果はリソース名を持たないので、分析でこのリソースが異常とされたかで見る
            bool system = systemResult && new Dao.AnalyzeSystemInfo().GetErrorResourceList().Contains(name);
            // A disk result for this monitor also counts as a SYSTEM_LIMIT hit, even when system
            // is false.
            var sections = new Dictionary<string, bool>
            {
                ["SYSTEM_LIMIT"] = system || diskResults.Exists(r => r.ResourceName == name),
                ["PROCESS_LIMIT"] = processResults.Exists(r => r.ResourceName == name),
                ["DISK_CAPACITY"] = diskCapacityResults.Exists(r => r.ResourceName == name)
            };
            foreach (var section in sections)
            {
                if (!section.Value)
                {
                    continue;
                }
                string script;
                try
                {
                    // A missing section gives an empty Analyze whose GetActions throws
                    // KeyNotFoundException, and the catch turns that into skipping the section.
                    script = config.GetValue(section.Key).GetActions("SCRIPT_EXEC");
                }
                catch (KeyNotFoundException)
                {
                    continue;
                }
                // For a monitor named mon1 that hit PROCESS_LIMIT, this passes 'action
                // PROCESS_LIMIT mon1'.
                string args = "action " + section.Key + " " + name;
                LogUtilCLP.Trace("ActionOperation " + script + " " + args);
                using var process = Common.ExecCmd(script, args);
                if (!process.WaitForExit(ScriptTimeOut))
                {
                    // Kill ends only the script process itself. The warning is then logged, and
                    // the loop goes on to the next section.
                    process.Kill();
                    LogUtilCLP.Warn(string.Format(Resource.ScriptTimeOut, script, args));
                }
            }
        }
    }
}
