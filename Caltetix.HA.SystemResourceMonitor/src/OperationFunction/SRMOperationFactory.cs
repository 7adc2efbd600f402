/*
 * Builds the operations the monitor runs: one WMI collector for each CollectCoreWmiName value, a
 * single disk-capacity collector, and analysis and action operations over given collects or
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caltetix.HA.SystemResourceMonitor.CommonFunction;
using Caltetix.HA.SystemResourceMonitor.ConfigurationFileFunction;
using Caltetix.HA.SystemResourceMonitor.ConfigurationFunction;

namespace Caltetix.HA.SystemResourceMonitor.OperationFunction
{
    /// <summary>
    /// 監視の処理を作る
    /// </summary>
    public static class SRMOperationFactory
    {
        /// <summary>
        /// WMI クラスごとの収集（CollectCoreWmiName の順）
        /// </summary>
        public static List<ICollect> Collect()
        {
            // Enum.GetValues returns the members sorted by value, so each member added to the enum
            // adds a collector in that order.
            return Enum.GetValues<CollectCoreWmiName>().Select(name => (ICollect)new WMICollect(name)).ToList();
        }

        public static List<IDiskCollect> CollectDiskCapacity()
        {
            return new List<IDiskCollect> { new DiskCapacityCollect() };
        }

        public static OperationBase Analyze(List<CollectInfo> collects)
        {
            return new AnalyzeOperation(collects);
        }

        public static OperationBase DiskAnalyze(List<CollectInfo> collects)
        {
            return new DiskAnalyzeOperation(collects);
        }

        public static OperationBase Action(List<AnalyzeResult> processResults, bool systemResult, List<AnalyzeResult> diskResults,
            List<AnalyzeResult> diskCapacityResults, HaSrmAnalyze config)
        {
            return new ActionOperation(processResults, systemResult, diskResults, diskCapacityResults, config);
        }
    }
}
