/*
 * Parses the SG file into one entry per monitor, each holding its type and named sections whose
 * keys are split into thresholds and actions. Parse keeps file order, and every KEY=VALUE line
 * belongs to the last [name] seen before it. A section missing from the file comes back as an
 * empty Analyze, so its GetActions throws KeyNotFoundException for any key.
 */
using System.Collections.Generic;

namespace Caltetix.HA.SystemResourceMonitor.ConfigurationFileFunction
{
    /// <summary>
    /// SG ファイルの監視リソース1件: [名前]、TYPE=sraw|psrw、SECTION.KEY=VALUE 行
    /// </summary>
    public class HaSrmAnalyze
    {
        private readonly Dictionary<string, Analyze> sections = new Dictionary<string, Analyze>();

        public HaSrmAnalyze(string resourceName)
        {
            ResourceName = resourceName;
        }

        public string ResourceName { get; }

        /// <summary>
        /// sraw（システム）または psrw（プロセス）
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// バックグラウンド（収集のみ）中か。どの監視もバックグラウンドで始まる
        /// </summary>
        public bool IsBackGround { get; set; } = true;

        /// <summary>
        /// セクション（SYSTEM_LIMIT, PROCESS_LIMIT, DISK_CAPACITY）。なければ空
        /// </summary>
        public Analyze GetValue(string section)
        {
            // The empty Analyze is not stored, so a missing section stays missing on later calls.
            return sections.TryGetValue(section, out Analyze analyze) ? analyze : new Analyze();
        }

        internal static List<HaSrmAnalyze> Parse(string[] lines)
        {
            var list = new List<HaSrmAnalyze>();
            HaSrmAnalyze current = null;
            foreach (string rawLine in lines)
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Repeated names give separate entries, and lookups by name then find only the
                    // first one.
                    current = new HaSrmAnalyze(line.Substring(1, line.Length - 2).Trim());
                    list.Add(current);
                    continue;
                }
                int equal = line.IndexOf('=');
                // Any of these makes the whole read fail: a key line before any [name], a line
                // without '=', or a line starting with '='. A line is a comment only when '#'
                // opens it, so 'A=1 # x' keeps '1 # x' as the value.
                if (current == null || equal <= 0)
                {
                    throw new SGFileReadException("Illegal line: " + line);
                }
                string key = line.Substring(0, equal).Trim();
                string value = line.Substring(equal + 1).Trim();
                int dot = key.IndexOf('.');
                if (key == "TYPE")
                {
                    current.Type = value;
                }
                else if (dot > 0)
                {
                    // For 'SYSTEM_LIMIT.SCRIPT_EXEC=run.bat' the section is SYSTEM_LIMIT and the
                    // key is SCRIPT_EXEC, an action. 'A.B.C=1' gives section A and key B.C, and a
                    // repeated key overwrites the earlier value.
                    string section = key.Substring(0, dot);
                    if (!current.sections.ContainsKey(section))
                    {
                        current.sections[section] = new Analyze();
                    }
                    current.sections[section].Set(key.Substring(dot + 1), value);
                }
                else
                {
                    throw new SGFileReadException("Illegal line: " + line);
                }
            }
            return list;
        }
    }

    /// <summary>
    /// 1セクションの閾値とアクション
    /// </summary>
    public class Analyze
    {
        // アクションのキー。ほかのキーは閾値
        private static readonly string[] ActionKeys = { "SCRIPT_EXEC" };

        private readonly Dictionary<string, string> actions = new Dictionary<string, string>();

        /// <summary>
        /// 閾値（キー → 値）
        /// </summary>
        public Dictionary<string, string> Limits { get; } = new Dictionary<string, string>();

        /// <summary>
        /// アクションの値。なければ KeyNotFoundException
        /// </summary>
        public string GetActions(string key)
        {
            return actions[key];
        }

        internal void Set(string key, string value)
        {
            // Keys compare exactly, so only SCRIPT_EXEC in that spelling and case becomes an
            // action.
            if (System.Array.IndexOf(ActionKeys, key) >= 0)
            {
                actions[key] = value;
            }
            else
            {
                Limits[key] = value;
            }
        }
    }
}
