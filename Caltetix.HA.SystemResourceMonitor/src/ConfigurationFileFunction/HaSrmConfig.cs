/*
 * Parses hasrm.conf into top-level values plus named option sections, each option section being
 * its own HaSrmConfig that holds values only.
 */
using System.Collections.Generic;

namespace Caltetix.HA.SystemResourceMonitor.ConfigurationFileFunction
{
    /// <summary>
    /// hasrm.conf: KEY=VALUE 行、# コメント、[NAME] 以降はそのオプションセクション
    /// </summary>
    public class HaSrmConfig
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        private readonly Dictionary<string, HaSrmConfig> options = new Dictionary<string, HaSrmConfig>();

        /// <summary>
        /// 値。キーがなければ null
        /// </summary>
        public string GetValue(string key)
        {
            return values.TryGetValue(key, out string value) ? value : null;
        }

        public void SetValue(string key, string value)
        {
            values[key] = value;
        }

        /// <summary>
        /// オプションセクション。なければ null
        /// </summary>
        public HaSrmConfig GetOptionValue(string name)
        {
            // Option sections have no options of their own, so calling this on one of them returns
            // null.
            return options.TryGetValue(name, out HaSrmConfig option) ? option : null;
        }

        internal static HaSrmConfig Parse(string[] lines)
        {
            var config = new HaSrmConfig();
            HaSrmConfig section = config;
            foreach (string rawLine in lines)
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = new HaSrmConfig();
                    // Once a [NAME] line appears, all later keys go to that section, with no way
                    // back to the top level. A repeated name replaces the earlier section along
                    // with its values.
                    config.options[line.Substring(1, line.Length - 2).Trim()] = section;
                    continue;
                }
                int equal = line.IndexOf('=');
                // Lines without '=' or starting with it are skipped rather than rejected. The
                // split is at the first '=', so 'CMD = a=b' stores 'a=b' under CMD.
                if (equal > 0)
                {
                    section.values[line.Substring(0, equal).Trim()] = line.Substring(equal + 1).Trim();
                }
            }
            return config;
        }
    }
}
