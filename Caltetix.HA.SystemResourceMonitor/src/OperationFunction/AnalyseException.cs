/*
 * Carries a failed analysis as an exception: process results keyed by monitor name and PID, a flag
 * for system CPU or memory, and lists of disk-usage and disk-capacity findings. AnalyzeResult is
 * one finding, holding the measured value beside the limit it passed.
 */
using System;
using System.Collections.Generic;

namespace Caltetix.HA.SystemResourceMonitor.OperationFunction
{
    /// <summary>
    /// 閾値を超えた分析結果
    /// </summary>
    public class AnalyseException : Exception
    {
        public AnalyseException(Dictionary<string, AnalyzeResult> analyzeResultDict, bool analyzeSystemResult,
            List<AnalyzeResult> analyzeDiskResultList, List<AnalyzeResult> analyzeDiskCapacityResultList)
            : base("A limit is exceeded.")
        {
            AnalyzeResultDict = analyzeResultDict;
            AnalyzeSystemResult = analyzeSystemResult;
            AnalyzeDiskResultList = analyzeDiskResultList;
            AnalyzeDiskCapacityResultList = analyzeDiskCapacityResultList;
        }

        /// <summary>
        /// プロセスの結果（キー: 監視名とプロセス ID）
        /// </summary>
        public Dictionary<string, AnalyzeResult> AnalyzeResultDict { get; }

        /// <summary>
        /// CPU または MEMORY の閾値を超えた
        /// </summary>
        public bool AnalyzeSystemResult { get; }

        /// <summary>
        /// Logical disks whose used percentage passed the DISK limit; AnalyzeOperation fills this
        /// list and DiskAnalyzeOperation passes it empty.
        /// </summary>
        public List<AnalyzeResult> AnalyzeDiskResultList { get; }

        public List<AnalyzeResult> AnalyzeDiskCapacityResultList { get; }
    }

    /// <summary>
    /// 1件の分析結果
    /// </summary>
    public class AnalyzeResult
    {
        public string ResourceName { get; set; }

        // 閾値のキー（CPU, MEMORY, DISK, マウントポイント）
        public string Key { get; set; }

        /// <summary>
        /// Value and Limit share a unit: percent for CPU, system MEMORY and DISK, KB for process
        /// MEMORY, MB for disk capacity.
        /// </summary>
        public double Value { get; set; }

        public double Limit { get; set; }

        // プロセスの結果のみ
        public uint Pid { get; set; }
    }
}
