/*
 * Holds one collection pass as a time plus rows per table, in a list that keeps only the newest
 * entries and tracks which ones were handed out for output. The output path calls
 * GetAllCollectList, then AllClear when writing succeeded or AddCollectList when it failed.
 * Analysis reads copies through GetNewCollectList, which leaves that bookkeeping alone. Every
 * member of the list takes the same lock.
 */
using System;
using System.Collections.Generic;
using Caltetix.HA.SystemResourceMonitor.ConfigurationFunction;

namespace Caltetix.HA.SystemResourceMonitor.CommonFunction
{
    /// <summary>
    /// 1回の収集情報（テーブル名 → 行）
    /// </summary>
    public class CollectInfo
    {
        public CollectInfo(DateTime time, Dictionary<string, List<ITable>> collects)
        {
            Time = time;
            Collects = collects;
        }

        public DateTime Time { get; }

        public Dictionary<string, List<ITable>> Collects { get; }
    }

    /// <summary>
    /// 収集情報リスト。出力のために渡した分を覚え、出力後に削除する
    /// </summary>
    public class CollectInfoList
    {
        private readonly object lockObject = new object();

        private readonly int maxCount;

        private readonly List<CollectInfo> collects = new List<CollectInfo>();

        // GetAllCollectList で渡した収集情報
        private readonly List<CollectInfo> handedOut = new List<CollectInfo>();

        public CollectInfoList(int maxCount)
        {
            this.maxCount = maxCount;
        }

        public int Count
        {
            get
            {
                lock (lockObject)
                {
                    return collects.Count;
                }
            }
        }

        /// <summary>
        /// 追加する。maxCount を超えたら古いものから捨てる
        /// </summary>
        public void SetCollectList(CollectInfo info)
        {
            lock (lockObject)
            {
                collects.Add(info);
                // With maxCount 3, adding a fourth entry removes index 0, the oldest one. A
                // maxCount of zero or less leaves the list empty after every add.
                while (collects.Count > maxCount)
                {
                    collects.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// 出力用: 保持している収集情報を渡し、渡したものとして覚える
        /// </summary>
        public List<CollectInfo> GetAllCollectList()
        {
            lock (lockObject)
            {
                // Only the latest hand-out is remembered, so a second call before AllClear
                // replaces the first set.
                handedOut.Clear();
                handedOut.AddRange(collects);
                return new List<CollectInfo>(collects);
            }
        }

        /// <summary>
        /// 分析用: 保持している収集情報の新しいリスト
        /// </summary>
        public List<CollectInfo> GetNewCollectList()
        {
            lock (lockObject)
            {
                return new List<CollectInfo>(collects);
            }
        }

        /// <summary>
        /// 渡した収集情報を削除する（その後に収集したものは残る）
        /// </summary>
        public void AllClear()
        {
            lock (lockObject)
            {
                // Matching is by reference, since CollectInfo keeps the default Equals. Entries
                // that SetCollectList trimmed in the meantime are simply not found.
                collects.RemoveAll(handedOut.Contains);
                handedOut.Clear();
            }
        }

        /// <summary>
        /// 出力に失敗したとき: 渡したことを忘れ、次回の出力に残す
        /// </summary>
        public void AddCollectList()
        {
            lock (lockObject)
            {
                handedOut.Clear();
            }
        }
    }
}
