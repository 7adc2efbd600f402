/*
 * Reads and clears control request files in work/event under the install path.
 * CheckEventControlFile parses each *.ctl file into an EventControl, oldest write first, and keeps
 * malformed ones in the list with isValid false. AllDeleteFile removes every such file and throws
 * once, listing those it could not remove.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Caltetix.HA.SystemResourceMonitor.CommonFunction;

namespace Caltetix.HA.SystemResourceMonitor.OperationFunction
{
    public enum EventControlType
    {
        MON_STOP,
        MON_START,
        ANALYZE,
        STOP
    }

    /// <summary>
    /// 制御要求ファイル（work/event/*.ctl）: 内容は "TYPE [MONITOR]"
    /// </summary>
    public class EventControl
    {
        public bool isValid { get; private set; }

        public EventControlType Type { get; private set; }

        public string Monname { get; private set; }

        private static string EventPath => Path.Combine(Common.GetInstallPath(), "work", "event");

        /// <summary>
        /// 制御要求（古い順）
        /// </summary>
        public static List<EventControl> CheckEventControlFile()
        {
            var controls = new List<EventControl>();
            if (!Directory.Exists(EventPath))
            {
                return controls;
            }
            // Ties in write time are broken by file name.
            foreach (FileInfo file in new DirectoryInfo(EventPath).GetFiles("*.ctl").OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name))
            {
                // Splits on any whitespace and drops empty pieces, so "MON_STOP  web" followed by
                // a newline gives two words.
                string[] words = File.ReadAllText(file.FullName).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                var control = new EventControl();
                // The ToString check rejects inputs that TryParse would accept but that are not
                // exact member names, such as "1" or a comma list; names are case-sensitive. An
                // unknown word leaves isValid false.
                if (words.Length > 0 && Enum.TryParse(words[0], out EventControlType type) && type.ToString() == words[0])
                {
                    control.Type = type;
                    // MON_STOP / MON_START は監視名が必要
                    bool needsMonitor = type == EventControlType.MON_STOP || type == EventControlType.MON_START;
                    // e.g. "MON_START web" is valid; "MON_START" and "STOP now" are not, though
                    // they still keep their Type.
                    control.isValid = words.Length == (needsMonitor ? 2 : 1);
                    control.Monname = needsMonitor && control.isValid ? words[1] : null;
                }
                controls.Add(control);
            }
            return controls;
        }

        /// <summary>
        /// 制御要求ファイルをすべて削除する（フォルダがなければ作る）。削除できなかったものは DeleteOperationException
        /// </summary>
        public static void AllDeleteFile()
        {
            // Creating the folder first means GetFiles cannot fail on a missing directory.
            Directory.CreateDirectory(EventPath);
            var failed = new List<string>();
            foreach (string file in Directory.GetFiles(EventPath, "*.ctl"))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // The remaining files are still tried; the exception lists every failure.
                    failed.Add(Path.GetFileName(file));
                }
            }
            if (failed.Count > 0)
            {
                throw new DeleteOperationException(failed);
            }
        }
    }

    /// <summary>
    /// 削除できなかったファイル
    /// </summary>
    public class DeleteOperationException : Exception
    {
        public DeleteOperationException(List<string> fileNames) : base("Could not delete: " + string.Join(" ", fileNames))
        {
            FileNames = fileNames;
        }

        public List<string> FileNames { get; }
    }
}
