/*
 * Runs a resource monitor as a provider. Load starts a background thread whose loop reads the
 * configuration, then repeatedly handles event-control files, collects system and process samples
 * and disk-capacity samples on separate timers, analyzes them, runs configured actions and reports
 * each resource as error or clear by running the SCRIPT_EXEC script. Samples build up in two
 * static lists that OutputXml and OutputXmlDiskCapacity write as XML and then empty, or restore if
 * writing fails. The isStop and isFirst dictionaries, filled at startup, decide which monitors are
 * live and whether their first clear was accepted. Unload sets isEnd, joins the thread and runs
 * one last analysis.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caltetix.HA.MidBase.Core;
using Caltetix.HA.MidBase.Provider;
using Caltetix.HA.MidBase.Util;
using Caltetix.HA.SystemResourceMonitor.CommonFunction;
using Caltetix.HA.SystemResourceMonitor.OperationFunction;
using Caltetix.HA.SystemResourceMonitor.ConfigurationFileFunction;
using Caltetix.HA.SystemResourceMonitor.ConfigurationFunction;
using Dao = Caltetix.HA.SystemResourceMonitor.ConfigurationFunction.Dao;
using Caltetix.HA.SystemResourceMonitor.StatInfoFunction;

namespace Caltetix.HA.SystemResourceMonitor.MonitorFunction
{
    /// <summary>
    /// SRMMonitorクラス
    /// </summary>
    public class SRMMonitor : ProviderBase
    {
        //監視中断フラグ
        Dictionary<string, bool> isStop = new Dictionary<string, bool>();

        //初回実行フラグ
        Dictionary<string, bool> isFirst = new Dictionary<string, bool>();

        //監視スレッド
        private Thread monitorThread;

        //終了フラグ
        private bool isEnd;

        //収集情報リスト
        private static CollectInfoList collectList;
        /// <summary>
        /// Disk-capacity samples are kept apart from collectList because they are gathered and
        /// analyzed on the DISKCAPACITY timers. Both lists are static so the static XML writers can
        /// read them. Both are created only inside Monitor after the configuration is read, so
        /// Unload and the writers assume Monitor has reached that point.
        /// </summary>
        private static CollectInfoList diskCollectList;

        //分析処理例外格納
        private Exception analyzeException;
        /// <summary>
        /// Analyze and DiskAnalyze set these fields to the Exception of their last operation that
        /// completed in time. An AnalyseException carries the findings that the loop turns into
        /// actions and notices, and null means the analysis found nothing. A timed-out analysis
        /// returns before assigning, so the earlier value stays.
        /// </summary>
        private Exception diskAnalyzeException;

        //データアクセスオブジェクト
        private Dao.WMIErr daoWMIErr;

        //ディスク容量監視フラグ
        private string sgDiskCapacity = null;

        //収集のみフラグ
        private bool isOnlyCollect;

        //推移グラフ情報取得オブジェクト
        private SRAStatInfo statInfo;
        /// <summary>
        /// Holds the task running statInfo.MainLoop, and null means none has been started.
        /// StatInfoTaskStart only starts a task while this is null, so the loop sets it to null
        /// before restarting a finished run.
        /// </summary>
        private Task statInfoTask;

        /// <summary>
        /// 初期化処理
        /// </summary>
        public override bool Load()
        {
            // Only creating and starting the thread is guarded. A failure is traced and ends the
            // whole process with exit code 1 instead of returning false, so whenever Load returns,
            // it returns true.
            try
            {
                // ログの初期化(Load() で LogUtil.Trace() を呼べるように)
                LogUtilCLP.Init();
                LogUtilCLP.Trace("SRMMonitor Load " + Resource.MethodStart);

                // 監視スレッドを起動する
                monitorThread = new Thread(Monitor);
                // A background thread does not keep the process alive by itself. Unload still
                // joins it, so the final analysis runs only after the loop has stopped touching
                // the shared lists.
                monitorThread.IsBackground = true;
                monitorThread.Start();
                LogUtilCLP.Trace("SRMMonitor Load " + Resource.MethodEnd);
            }
            catch (Exception ex)
            {
                LogUtilCLP.Trace(string.Format(Resource.LoadException, ex));
                // ログの終了処理
                LogUtilCLP.Term();
                // 異常終了
                Environment.Exit(1);
            }
            return true;
        }

        /// <summary>
        /// 終了処理
        /// </summary>    
        public override bool Unload()
        {
            LogUtilCLP.Init();
            LogUtilCLP.Trace("SRMMonitor Unload " + Resource.MethodStart);
            // 終了要求
            isEnd = true;

            // スレッドの終了待ち
            monitorThread.Join();

            // Setting isEnd makes the loop break at its next check, and Join waits for that. The
            // analysis here therefore works on the last samples with nothing collecting alongside
            // it. An empty list is skipped because there is nothing to analyze.
            if (collectList.GetAllCollectList().Count != 0)
            {
                Analyze();
            }

            //ディスク容量監視実施のときのみ
            if (diskCollectList.GetAllCollectList().Count != 0 && !string.IsNullOrEmpty(sgDiskCapacity) &&
                sgDiskCapacity.Equals("ENABLE"))
            {
                // The final disk analysis runs only when disk monitoring is exactly ENABLE and
                // samples exist. The null-or-empty test keeps Equals from being called on a
                // missing setting.
                DiskAnalyze();
            }
            LogUtilCLP.Trace("SRMMonitor Unload " + Resource.MethodEnd);
            return true;
        }

        /// <summary>
        /// Decides whether this loop pass should collect and analyze. It returns true while
        /// isOnlyCollect is set, or when at least one monitor is not stopped. For a running monitor
        /// that is still marked first and is not in background mode, it also sends a clear notice,
        /// with the kind taken from the resource type: sraw sends "clear system name", psrw sends
        /// "clear process name", and any other type sends nothing. CallShmWrite resets isFirst only
        /// after the script exits with 0, so the clear is sent again on each pass until it
        /// succeeds.
        /// </summary>
        private bool CheckMon(string cmdpathShm)
        {
            var monPath = false;

            //resident common解析失敗時の場合
            if (isOnlyCollect)
            {
                // isOnlyCollect starts true in Monitor and is cleared only when a MON_START event
                // turns background mode off. Until then every pass collects, and no first-time
                // clears are sent.
                monPath = true;
                return monPath;
            }

            foreach (var monname in isStop.Keys)
            {
                if (!isStop[monname])
                {
                    if (isFirst[monname] && !Common.IsBackGroundByMonname(monname))
                    {
                        var kind = "";
                        switch (Common.GetRscType(monname))
                        {
                            case "sraw":
                                kind = "system";
                                break;
                            case "psrw":
                                kind = "process";
                                break;
                        }

                        if (!kind.Equals(""))
                        {
                            CallShmWrite(cmdpathShm, "clear " + kind + " " + monname, monname);
                        }
                    }
                    // One running monitor is enough. For example, with A stopped and B running the
                    // result is true. Only when every entry in isStop is true, or isStop is empty,
                    // does the pass skip collection.
                    monPath = true;
                }
            }
            return monPath;
        }

        /// <summary>
        /// 監視処理
        /// </summary>
        private void Monitor()
        {
            var preCollectTime = DateTime.Now;
            var preAnalyzeTime = DateTime.Now;
            var diskCollectTime = preCollectTime;
            var diskAnalyzeTime = preCollectTime;
            // statInfo_execute defaults to true and interval to SRAStatInfo.INTERVAL_DEFVAL. Each
            // is changed only by the setting checks made after the configuration is read.
            bool statInfo_execute = true;
            int interval = SRAStatInfo.INTERVAL_DEFVAL;
            DateTime preStatInfoTime = DateTime.Now;

            // ログの初期化
            LogUtilCLP.Init();
            LogUtilCLP.Trace(Resource.MethodStart);

            isEnd = false;
            // Collect-only mode starts on, so samples are gathered even while every monitor is
            // stopped (see CheckMon).
            isOnlyCollect = true;
            //初期化に失敗した場合は異常終了する
            try
            {
                // REGISTRY情報の読み込み
                Caltetix.HA.MidBase.Core.Configuration.Init();
                // 設定ファイル情報の読み込み
                ConfigurationFile.Read();

                /////監視対象の数を配列に追加
                foreach (string backGroundName in Common.GetIsBackGroundDict().Keys)
                {
                   // One isStop entry and one isFirst entry are created for each monitor name in
                   // the background dictionary, whose keys are unique. Every monitor starts not
                   // stopped and marked first, so CheckMon sends an initial clear for each
                   // eligible one.
                   isStop.Add(backGroundName, false);
                   isFirst.Add(backGroundName, true);
                }
                                

                // オンライン用ワーク出力先の上書き
                string outputPathData = Common.GetInstallPath() + "\\data";
                // The configured data output path is replaced by the install directory's data
                // folder. For example, an install path of C:\X gives C:\X\data, which the XML
                // writers also fall back to.
                ConfigurationFile.HaSrmConfig.SetValue("OUTPUT_DATA_FILE_PATH", outputPathData);
                LogUtilCLP.Trace(string.Format(Resource.ParamOverride, "OUTPUT_DATA_FILE_PATH", outputPathData));

                // Leftover event-control files are deleted before the loop starts, so requests
                // written before startup are not acted on. A failure here arrives as a
                // DeleteOperationException and is fatal.
                EventControl.AllDeleteFile();
                //SGWMI情報の初期化
                WmiErrFlgInit();
            }
            catch (DeleteOperationException deleteEx)
            {
                // The names of the files that could not be deleted are joined with spaces for the
                // message. For example, a.ctl and b.ctl build " a.ctl b.ctl", which Trim turns
                // into "a.ctl b.ctl".
                var deleteFileNames = "";
                foreach (var tmpFile in deleteEx.FileNames)
                {
                    deleteFileNames = deleteFileNames + " " + tmpFile;
                }

                LogUtilCLP.Trace(deleteEx.ToString());
                LogUtilCLP.Trace(string.Format(Resource.FailedDeleteFile, deleteFileNames.Trim()));
                //起動失敗のEventLog出力
                LogUtilCLP.Error(Resource.FailedSRM);
                LogUtilCLP.EventLog((uint)enumEventId.FailedSRM, true);
                LogUtilCLP.Term();
                // 異常終了
                Environment.Exit(1);
            }
            catch (SGFileReadException)
            {
                // A failure to read the configuration file has its own event ID, separate from the
                // general startup failure, and also ends the process.
                LogUtilCLP.Error(Resource.FailedReadingSGFile);
                LogUtilCLP.EventLog((uint)enumEventId.FailedReadingSGFile, true);
                LogUtilCLP.Term();
                // 異常終了
                Environment.Exit(1);
            }
            catch (Exception e)
            {
                // Any other startup failure is traced in full and reported as a general startup
                // failure before exiting with code 1.
                LogUtilCLP.Trace(e.ToString());
                //起動失敗のEventLog出力
                LogUtilCLP.Error(Resource.FailedSRM);
                LogUtilCLP.EventLog((uint)enumEventId.FailedSRM, true);
                LogUtilCLP.Term();
                // 異常終了
                Environment.Exit(1);
            }

            // コレクトリストの初期化
            collectList = new CollectInfoList(Properties.Settings.Default.MaxCollectCount);
            // The intervals are in seconds, since the loop compares them with TotalSeconds. For
            // example, MONITOR_INTERVAL 10 and ANALYZE_INTERVAL 60 give about six collections per
            // analysis.
            int intervalTimeMonitor = int.Parse(ConfigurationFile.HaSrmConfig.GetValue("MONITOR_INTERVAL"));
            int intervalTimeAnalyze = int.Parse(ConfigurationFile.HaSrmConfig.GetValue("ANALYZE_INTERVAL"));
            // The timers start only after setup, so the first collection and the first analysis
            // each come one full interval after this point, not at once.
            preCollectTime = preAnalyzeTime = DateTime.Now;
            //ディスク監視用のコレトクリストの初期化
            diskCollectList = new CollectInfoList(Properties.Settings.Default.MaxCollectCount);
            // The disk-capacity intervals come from the DISKCAPACITY option block and are also
            // compared in seconds.
            int intervalDiskCollectTime = int.Parse(ConfigurationFile.HaSrmConfig.GetOptionValue("DISKCAPACITY").GetValue("MONITOR_INTERVAL"));
            int intervalDiskAnalyzeTime = int.Parse(ConfigurationFile.HaSrmConfig.GetOptionValue("DISKCAPACITY").GetValue("ANALYZE_INTERVAL"));
            // Disk collection and analysis run only when this value equals "ENABLE" exactly,
            // compared with case-sensitive string.Equals. Any other value leaves the disk timers
            // unused.
            sgDiskCapacity = ConfigurationFile.HaSrmConfig.GetOptionValue("DISKCAPACITY").GetValue("MONITOR_DISK_CAPACITY");
            diskCollectTime = diskAnalyzeTime = preCollectTime;

            Common.GetOsInfo();
            // The notification script path comes from the first analysis configuration whose
            // SYSTEM_LIMIT defines a SCRIPT_EXEC action. Configurations without one throw
            // KeyNotFoundException and are skipped. If none defines it, the path stays empty and
            // CallShmWrite only warns instead of running anything.
            string actionSystemScript = "";
            //システムの場合
            foreach (var haSrmAnalyzeConfig in ConfigurationFile.HaSrmAnalyzeConfigList)
            {
                Analyze analyze = haSrmAnalyzeConfig.GetValue("SYSTEM_LIMIT");
                try
                {
                    actionSystemScript = analyze.GetActions("SCRIPT_EXEC");
                    break;
                }
                catch (KeyNotFoundException){
                    actionSystemScript = "";
                }
            }

            // systemErrorRscList holds the resources last reported as system errors, and
            // diskErrorRscList those last reported as disk-capacity errors. Each analysis path
            // checks the other list, so clearing one kind of error sends no clear while the other
            // kind is still raised for the same resource.
            List<string> systemErrorRscList = new List<string>();
            List<string> diskErrorRscList = new List<string>();

            //推移グラフ情報取得の設定値取得
            try
            {
                // Only the exact value "0" turns the trend-graph task off. A missing or unreadable
                // key is caught and traced, and the task stays enabled.
                if (ConfigurationFile.HaSrmConfig.GetValue("STATINFO_EXECUTE").Equals("0"))
                {
                    statInfo_execute = false;
                }
            }
            catch (Exception e)
            {
                LogUtilCLP.Trace(string.Format(Resource.FailedGetParam, "STATINFO_EXECUTE", "enable"), e);
            }

            if (statInfo_execute)
            {
                // 推移グラフ情報取得スレッドを起動する
                bool rtnStatInfoTask = StatInfoTaskStart();

                // preStatInfoTime is lined up with the collect timer, so the first restart check
                // is one interval after startup.
                preStatInfoTime = preCollectTime;

                // CheckValue is called only when the start failed. It receives interval by
                // reference together with INTERVAL_MIN, INTERVAL_MAX and INTERVAL_DEFVAL. If it
                // throws, the current value is kept and the failure is traced with that value.
                if (!rtnStatInfoTask)
                {
                    try
                    {
                        SRAStatInfoMinMaxDefault MinMaxDefault = new SRAStatInfoMinMaxDefault(SRAStatInfo.INTERVAL_MIN, SRAStatInfo.INTERVAL_MAX, SRAStatInfo.INTERVAL_DEFVAL);
                        MinMaxDefault.CheckValue(ref interval, "STATINFO_INTERVAL");
                    }
                    catch (Exception e)
                    {
                        LogUtilCLP.Trace(string.Format(Resource.FailedGetParam, "STATINFO_INTERVAL", "default value (" + interval +")"), e);
                    }                   
                }
              
            }

            // errorCount counts passes that failed in a row. Each pass that gets through resets it
            // to 0, and each caught exception adds one.
            var errorCount = 0;

            // Each pass runs in this order: event-control files, end check, trend-graph restart,
            // and then, if CheckMon allows, collect, disk collect, analysis with notices, disk
            // analysis with notices, and the WMI error check. The pass then sleeps one second.
            // isEnd is checked after each slow step, so an end request from Unload or a STOP event
            // stops the loop before the timers are updated.
            while (true)
            {
                try
                {
                    // イベント制御ファイルの処理
                    EventOperation();

                    // 監視プロセスの終了要求かチェックする
                    if (isEnd)
                    {
                        // スレッド終了
                        break;
                    }

                    // 推移グラフ情報
                    if (statInfo_execute)
                    {
                        // 推移グラフ情報取得間隔時間が経過していたら推移グラフ情報取得する
                        if ((DateTime.Now - preStatInfoTime).TotalSeconds >= interval)
                        {

                            // 前回の推移グラフ情報取得が完了していたら
                            if (IsCompletedStatInfoTask())
                            {
                                // 推移グラフ情報取得処理再実行
                                statInfoTask = null;
                                // A finished run is replaced only once it has completed. If the
                                // previous run is still going, this check is skipped, but
                                // preStatInfoTime is still updated. For example, with an interval
                                // of 60 and a run lasting 90 s, the check at 60 s skips and the
                                // one at 120 s restarts.
                                StatInfoTaskStart();
                            }

                            // 最終推移グラフ情報取得日時を現在時刻で更新する
                            preStatInfoTime = DateTime.Now;
                        }
                    }

                    {
                        // CheckMon receives the script path because it may send first-time clear
                        // notices itself. When it returns false, this pass does no collection,
                        // analysis or WMI check, only the event handling and the sleep.
                        if (CheckMon(actionSystemScript))
                        {

                            // コレクト
                            // コレクト間隔時間が経過していたらコレクトする
                            if ((DateTime.Now - preCollectTime).TotalSeconds >= intervalTimeMonitor)
                            {
                                // コレクト実行
                                Collect();

                                // スレッド終了
                                if (isEnd)
                                {
                                    break;
                                }

                                // 最終採取日時を現在時刻で更新する
                                preCollectTime = DateTime.Now;
                            }


                            // This Equals runs on every pass, so MONITOR_DISK_CAPACITY must hold a
                            // non-null value once the configuration is loaded.
                            if (sgDiskCapacity.Equals("ENABLE"))
                            {
                                if ((DateTime.Now - diskCollectTime).TotalSeconds >= intervalDiskCollectTime)
                                {
                                    DiskCapacityCollect();
                                    // スレッド終了
                                    if (isEnd)
                                    {
                                        break;
                                    }

                                    diskCollectTime = DateTime.Now;
                                }
                            }


                            // 分析
                            // 分析間隔時間が経過していたら分析する
                            if ((DateTime.Now - preAnalyzeTime).TotalSeconds >= intervalTimeAnalyze)
                            {
                                // 分析実行
                                Analyze();

                                // スレッド終了
                                if (isEnd)
                                {
                                    break;
                                }
                                ////////////
                                // 最終分析日時を現在時刻で更新する
                                preAnalyzeTime = DateTime.Now;
                                // The system error list is rebuilt from each analysis, so a
                                // resource stays listed only while the latest analysis reports it
                                // as a system error.
                                systemErrorRscList.Clear();

                                // analyzeException comes from the last Analyze that completed in
                                // time. If the Analyze just above timed out, the earlier result is
                                // acted on again.
                                if (analyzeException != null)
                                {
                                    AnalyseException warnException = analyzeException as AnalyseException;
                                    if (warnException != null)
                                    {
                                        // Actions and notices run only when the AnalyseException
                                        // carries per-process results or a system result. An
                                        // AnalyseException with neither sends nothing, neither
                                        // errors nor clears.
                                        if (warnException.AnalyzeResultDict.Count > 0 || warnException.AnalyzeSystemResult)
                                        {
                                            //プロセス
                                            Dao.AnalyzeProcessInfo analyzeProcess = new Dao.AnalyzeProcessInfo();
                                            // The process resources come from the configuration,
                                            // not from the analysis result, so every configured
                                            // psrw resource with an analysis configuration gets an
                                            // Action call and, outside background mode, an error
                                            // or clear notice.
                                            List<string> processRscList = ConfigurationFile.GetResourceListByConfiguration("psrw");
                                            if (processRscList == null)
                                            {
                                                LogUtilCLP.Warn(string.Format(Resource.FunctionError, "GetResourceListByConfiguration"));
                                            }
                                            else
                                            {
                                                foreach (var processRscName in processRscList)
                                                {
                                                    HaSrmAnalyze haSrmAnalyzeConfig = ConfigurationFile.GetHaSrmAnalyzeByResourceName(processRscName);
                                                    if (haSrmAnalyzeConfig != null)
                                                    {
                                                        // Action receives every result in the exception
                                                        // together with this one resource's configuration,
                                                        // so it is invoked once per configured resource. It
                                                        // blocks until the action completes or isEnd is set,
                                                        // which delays the rest of the pass.
                                                        Action(warnException, haSrmAnalyzeConfig);
                                                        // Actions run even in background mode. Only the
                                                        // notices depend on psrw not being in background
                                                        // mode.
                                                        if (!Common.IsBackGroundByRscType("psrw"))
                                                        {
                                                            // The error list is read after each action. A
                                                            // resource in it gets "error process name", and a
                                                            // resource missing from it gets "clear process
                                                            // name". A null list only logs a warning and sends
                                                            // nothing for that resource.
                                                            var errorProcessRscNameList = analyzeProcess.GetErrorResourceList();
                                                            if (errorProcessRscNameList != null && errorProcessRscNameList.Contains(processRscName))
                                                            {
                                                            //異常状態を監視部へ通知する
                                                            CallShmWrite(actionSystemScript, "error process " + processRscName, processRscName);
                                                            }
                                                            else if (errorProcessRscNameList == null)
                                                            {
                                                                LogUtilCLP.Warn(string.Format(Resource.FunctionError, "GetErrorResourceList"));
                                                            }
                                                        else {
                                                            // 正常状態を監視部へ通知する
                                                            CallShmWrite(actionSystemScript, "clear process " + processRscName, processRscName);
                                                        }
                                                }
                                                    }
                                                else
                                                {
                                                        LogUtilCLP.Warn(string.Format(Resource.FunctionError, "GetHaSrmAnalyzeByResourceName"));
                                                    }
                                                }
                                            }

                                            //システム
                                            var analyzeSystem = new Dao.AnalyzeSystemInfo();
                                            // Unlike the process resources above, the system
                                            // resources come from the DAO's resource list rather
                                            // than from the configuration.
                                            var rscNameList = analyzeSystem.GetResourceList();
                                            if (rscNameList == null)
                                            {
                                                LogUtilCLP.Warn(string.Format(Resource.FunctionError, "GetResourceList"));
                                            }
                                            else
                                            {
                                                foreach (var systemRscName in rscNameList)
                                                {
                                                    HaSrmAnalyze haSrmAnalyzeConfig = ConfigurationFile.GetHaSrmAnalyzeByResourceName(systemRscName);
                                                    if (haSrmAnalyzeConfig != null)
                                                    {
                                                        Action(warnException, haSrmAnalyzeConfig);
                                                        if (!Common.IsBackGroundByRscType("sraw"))
                                                        {
                                                            var errorSystemRscNameList = analyzeSystem.GetErrorResourceList();
                                                            if (errorSystemRscNameList != null && errorSystemRscNameList.Contains(systemRscName))
                                                            {
                                                                //異常状態を監視部へ通知する
                                                                CallShmWrite(actionSystemScript, "error system " + systemRscName, systemRscName);
                                                                // Recording the resource here stops a later disk
                                                                // analysis with no findings from sending "clear
                                                                // diskcap" for it.
                                                                systemErrorRscList.Add(systemRscName);
                                                            }
                                                            else if (errorSystemRscNameList == null)
                                                            {
                                                                LogUtilCLP.Warn(string.Format(Resource.FunctionError, "GetErrorResourceList"));
                                                            }
                                                            else
                                                            {
                                                                // A system clear is held back while the last disk
                                                                // analysis listed the resource as a disk-capacity
                                                                // error, because both notices concern the same
                                                                // resource name. For example, resource C with a disk
                                                                // error and no system error gets no clear here.
                                                                if (!diskErrorRscList.Contains(systemRscName))
                                                                {
                                                                    // 正常状態を監視部へ通知する
                                                                    CallShmWrite(actionSystemScript, "clear system " + systemRscName, systemRscName);
                                                                }
                                                                if (systemErrorRscList.Contains(systemRscName))
                                                                {
                                                                    systemErrorRscList.Remove(systemRscName);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        LogUtilCLP.Warn(string.Format(Resource.FunctionError, "GetHaSrmAnalyzeByResourceName"));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Any other exception type from the analysis is only
                                        // traced, and no notices of either kind are sent this
                                        // round.
                                        LogUtilCLP.Trace(analyzeException.ToString());
                                    }
                                }              
                                else
                                {
                                    //システムの場合
                                    if (!Common.IsBackGroundByRscType("sraw"))
                                    {
                                        // With no analysis exception, everything counts as normal.
                                        // Every system resource not in diskErrorRscList gets a
                                        // clear, and every configured process gets a clear, each
                                        // only when its resource type is not in background mode.
                                        var analyzeSystem = new Dao.AnalyzeSystemInfo();
                                        var rscNameList = analyzeSystem.GetResourceList();
                                        if (rscNameList != null)
                                        {
                                            foreach (var tmpRscName in rscNameList)
                                            {
                                                if (!diskErrorRscList.Contains(tmpRscName))
                                                {
                                                    //正常状態を監視部へ通知する
                                                    CallShmWrite(actionSystemScript, "clear system " + tmpRscName, tmpRscName);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            LogUtilCLP.Warn(string.Format(Resource.FunctionError, "GetResourceList"));
                                        }
                                    }

                                    //プロセスの場合
                                    if (!Common.IsBackGroundByRscType("psrw"))
                                    {
                                        var analyzeProcess = new Dao.AnalyzeProcessInfo();
                                        var processRscList = ConfigurationFile.GetResourceListByConfiguration("psrw");
                                        if (processRscList != null)
                                        {
                                            foreach (var processRscName in processRscList)
                                            {
                                                //異常発生なし。RESIDENT終了処理が呼ばれたときも
                                                //正常状態を監視部へ通知する
                                                CallShmWrite(actionSystemScript, "clear process " + processRscName, processRscName);
                                            }
                                        }
                                        else
                                        {
                                            LogUtilCLP.Warn(string.Format(Resource.FunctionError, "GetResourceListByConfiguration"));
                                        }
                                    }

                                }
                                // スレッド終了
                                if (isEnd)
                                {
                                    break;
                                }
                            }

                            if (sgDiskCapacity.Equals("ENABLE"))
                            {
                                // Disk analysis keeps its own timer, separate from the main
                                // analysis, so the two error lists are refreshed at different
                                // moments.
                                if ((DateTime.Now - diskAnalyzeTime).TotalSeconds >= intervalDiskAnalyzeTime)
                                {
                                    DiskAnalyze();

                                    // スレッド終了
                                    if (isEnd)
                                    {
                                        break;
                                    }

                                    diskAnalyzeTime = DateTime.Now;
                                    // The disk error list is rebuilt from each completed disk
                                    // analysis, so a name drops out as soon as an analysis stops
                                    // reporting it.
                                    diskErrorRscList.Clear();

                                    if (diskAnalyzeException != null)
                                    {
                                        AnalyseException warnException = diskAnalyzeException as AnalyseException;
                                        if (warnException != null)
                                        {
                                            // An AnalyseException with no disk-capacity entries
                                            // sends nothing, not even clears.
                                            if (warnException.AnalyzeDiskCapacityResultList.Count > 0)
                                            {
                                                // rscNameList removes repeated resource names among
                                                // the results. For example, three results for
                                                // resource R produce one Action call and one "error
                                                // diskcap R" notice, and add R once to
                                                // diskErrorRscList.
                                                var rscNameList = new List<string>();
                                                foreach (var tmpResult in warnException.AnalyzeDiskCapacityResultList)
                                                {
                                                    if (!rscNameList.Contains(tmpResult.ResourceName))
                                                    {
                                                        HaSrmAnalyze haSrmAnalyzeConfig =
                                                            ConfigurationFile.GetHaSrmAnalyzeByResourceName(tmpResult.ResourceName);
                                                        if (haSrmAnalyzeConfig != null)
                                                        {
                                                            // As in the system path, Action runs even in
                                                            // background mode. Only the notice and the
                                                            // error-list entry depend on sraw not being in
                                                            // background mode.
                                                            Action(warnException, haSrmAnalyzeConfig);
                                                            if (!Common.IsBackGroundByRscType("sraw"))
                                                            {
                                                                //異常状態を監視部へ通知する
                                                                CallShmWrite(actionSystemScript, "error diskcap " + tmpResult.ResourceName, tmpResult.ResourceName);
                                                                diskErrorRscList.Add(tmpResult.ResourceName);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            LogUtilCLP.Warn(string.Format(Resource.FunctionError, "GetHaSrmAnalyzeByResourceName"));
                                                        }
                                                        // The name is marked as handled whether or not its
                                                        // configuration was found, so a missing
                                                        // configuration is warned about once per disk
                                                        // analysis.
                                                        rscNameList.Add(tmpResult.ResourceName);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A non-analysis exception is only traced. No disk
                                            // notices are sent and diskErrorRscList stays empty.
                                            LogUtilCLP.Trace(diskAnalyzeException.ToString());
                                        }
                                    }
                                    else
                                    {
                                        //異常発生なし。
                                        if (!Common.IsBackGroundByRscType("sraw"))
                                        {
                                            // With no disk findings, each system resource gets
                                            // "clear diskcap" unless the latest system analysis
                                            // listed it as a system error.
                                            var analyzeSystem = new Dao.AnalyzeSystemInfo();
                                            var rscNameList = analyzeSystem.GetResourceList();
                                            if (rscNameList != null)
                                            {
                                                foreach (var tmpRscName in rscNameList)
                                                {
                                                    // systemErrorRscList comes from the latest
                                                    // process/system analysis, so this depends on the
                                                    // relative timing of the two analysis timers.
                                                    if (!systemErrorRscList.Contains(tmpRscName))
                                                    {
                                                        //正常状態を監視部へ通知する
                                                        CallShmWrite(actionSystemScript,
                                                            "clear diskcap " + tmpRscName, tmpRscName);

                                                    }
                                                }
                                            }
                                            else
                                            {
                                                LogUtilCLP.Warn(string.Format(Resource.FunctionError, "GetResourceList"));
                                            }
                                        }
                                    }
                                    // スレッド終了
                                    if (isEnd)
                                    {
                                        // The disk notices above can each run the script for up to
                                        // 30 seconds, so this check catches an end request that
                                        // arrived meanwhile, before the WMI check.
                                        break;
                                    }
                                }
                            }
                            // WMI エラー履歴監視
                            var wmiErr = new Dao.WMIErr();
                            // Every core WMI class's error record is read. When the count reaches
                            // MaxWMIErrorCount, or the record's EndFlag is set, one last Analyze
                            // runs and the process exits logged with code 1. For example, with a
                            // limit of 5, a count of 5 exits while 4 does not.
                            var coreWmiNames = Enum.GetValues(typeof(CollectCoreWmiName));
                            foreach (CollectCoreWmiName collectCoreWmiName in coreWmiNames)
                            {
                                WMIErr readWmiErr = wmiErr.Read(collectCoreWmiName.ToString());
                                if (Properties.Settings.Default.MaxWMIErrorCount <= readWmiErr.WmiErrCount
                                    || readWmiErr.EndFlag)
                                {
                                    Analyze();
                                    LogUtilCLP.Error(Resource.FailedSRM);
                                    LogUtilCLP.EventLog((uint)enumEventId.FailedSRM, true);
                                    LogUtilCLP.Term();
                                    // 異常終了
                                    Environment.Exit(1);
                                }
                            }
                        }
                    }

                    // 監視プロセスの終了要求かチェックする
                    if (isEnd)
                    {
                        // スレッド終了
                        break;
                    }

                    errorCount = 0;

                    // The loop wakes once a second, and each step compares its interval with its
                    // own recorded time. The real period is therefore the configured interval plus
                    // up to a second, plus the time the pass itself takes.
                    Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    LogUtilCLP.Trace(e.ToString());
                    // For example, with MaxErrorCount 3, three failing passes in a row end the
                    // process, while a pass that gets through in between resets the count. A
                    // MaxErrorCount of 0 turns the limit off, and the loop retries without end.
                    errorCount++;
                    LogUtilCLP.Trace(string.Format(Resource.ErrorCountTrace, Properties.Settings.Default.MaxErrorCount, errorCount));

                    // リトライ上限に達したら、アプリ異常終了
                    if( Properties.Settings.Default.MaxErrorCount != 0 && Properties.Settings.Default.MaxErrorCount <= errorCount )
                    {
                        LogUtilCLP.Error(Resource.FailedSRM);
                        //起動失敗のEventLog出力
                        LogUtilCLP.EventLog((uint)enumEventId.FailedSRM, true);                 
                        LogUtilCLP.Term();
                        // 異常終了
                        Environment.Exit(1);                        
                    }

                    // After a failure the loop waits a whole monitor interval instead of one
                    // second, for example 10 s for MONITOR_INTERVAL 10. The timers are not reset,
                    // so a step that is due runs again on the next pass.
                    Thread.Sleep(intervalTimeMonitor * 1000);
                }
            }

            // 推移グラフ情報取得スレッドが実行中かつ終了要求されてたら推移グラフ情報取得スレッドを停止する
            if (statInfo_execute)
            {
                // StatInfoTaskStop only signals the trend-graph task to end through SetIsEnd and
                // does not wait for it.
                StatInfoTaskStop();
            }

            // 終了に伴うファイル削除
            try
            {
                // Leftover event-control files are deleted on the way out. Unlike at startup, a
                // failure here is only traced, and the thread still ends normally.
                EventControl.AllDeleteFile();
            }
            catch (DeleteOperationException deleteEx)
            {
                // ファイル削除に失敗しても監視処理スレッドを終了する
                LogUtilCLP.Trace(deleteEx.ToString());
            }

            // ログの終了処理
            LogUtilCLP.Trace(Resource.MethodEnd);

        }

        /// <summary>
        /// Runs the notification script with arguments such as "error system NAME" and waits up to
        /// 30 seconds. On a timeout the process is killed and a warning is logged. Once it
        /// finishes, the exit code is compared with every ErrorShmWriteCmdReturnCode value, and a
        /// match ends the whole process with code 1. Exit code 0 clears the monitor's first-time
        /// flag. An empty or missing script path only logs a warning, so the notice is dropped and
        /// the loop goes on. monname is used as an isFirst key whenever the script finishes in
        /// time.
        /// </summary>
        private void CallShmWrite(string cmdpath, string args, string monname)
        {
            LogUtilCLP.Trace("SRMMonitor CallShmWrite (" + args +") " + Resource.MethodStart);
            //設定ファイルにに記録されているかどうか
            if (!string.IsNullOrEmpty(cmdpath) && File.Exists(cmdpath))
            {
                const int timeout = 30000;
                // using var disposes the Process object when the method returns, including after
                // Kill on the timeout path.
                using var shmProcess = Common.ExecCmd(cmdpath, args);
                //終了を待つ
                if (!shmProcess.WaitForExit(timeout))
                {
                    shmProcess.Kill();
                    LogUtilCLP.Warn(string.Format(Resource.ScriptTimeOut, cmdpath, args));
                }
                else
                {
                    // For example, exit code 33 matches SETMONRET, is logged by that name and ends
                    // the process. Exit code 1 matches nothing, is otherwise ignored and does not
                    // clear isFirst.
                    foreach (int code in Enum.GetValues(typeof(ErrorShmWriteCmdReturnCode)))
                    {
                        if (shmProcess.ExitCode == code)
                        {
                            LogUtilCLP.Warn(
                                string.Format(Resource.ShmWriteError, Enum.GetName(typeof(ErrorShmWriteCmdReturnCode), shmProcess.ExitCode))
                                );
                            LogUtilCLP.Error(string.Format(Resource.FailedSRM));
                            //起動失敗のEventLog出力
                            LogUtilCLP.EventLog((uint)enumEventId.FailedSRM, true);
                        
                            // 異常終了
                            Environment.Exit(1);
                            break;
                        }
                    }

                    //対象監視が初回、かつ正常というのが記録されている場合はFalseにする
                    if (isFirst[monname] && shmProcess.ExitCode == 0)
                    {
                        // Only a successful first notice clears the flag. A nonzero exit that is
                        // not fatal leaves it set, so CheckMon sends the first clear again on the
                        // next pass.
                        isFirst[monname] = false;
                    }
                }
            }
            else
            {
                LogUtilCLP.Warn(
                    string.Format(Resource.KeyValueNotFound,
                        cmdpath, "SCRIPT_EXEC"));
            }
            LogUtilCLP.Trace("SRMMonitor CallShmWrite " + Resource.MethodEnd);
        }


        /// <summary>
        /// Script exit codes that CallShmWrite treats as fatal. Any other nonzero code is not acted
        /// on.
        /// </summary>
        private enum ErrorShmWriteCmdReturnCode
        {
            SHMRMA = 30,
            SETMONRET = 33,
            SETDESCRIPT = 32
        }

        /// <summary>
        /// Reads every pending event-control file and applies each in the order returned. MON_STOP
        /// marks a monitor stopped and first again. MON_START marks it running and, when background
        /// mode is switched off, ends collect-only mode. ANALYZE runs an analysis at once if
        /// samples exist, and STOP sets isEnd. Invalid files are skipped. All control files are
        /// then deleted, so each request is handled once, and a deletion failure throws into the
        /// loop's error handling.
        /// </summary>
        private void EventOperation()
        {
            foreach (var ctrl in EventControl.CheckEventControlFile())
            {
                // 無効なファイルは無視
                if (!ctrl.isValid)
                {
                    continue;
                }

                // 監視中断
                if (ctrl.Type == EventControlType.MON_STOP)
                {
                    // Names not registered at startup are ignored for isStop and isFirst, but are
                    // still passed to BackGroundOn.
                    if (isStop.ContainsKey(ctrl.Monname))
                    {
                        isStop[ctrl.Monname] = true;
                    }
                    
                    if (Common.BackGroundOn(ctrl.Monname))
                    {
                        LogUtilCLP.Trace("Stop monitoring. (" + ctrl.Monname + ")");              
                    }
                    //解析、監視再開のタイミングで
                    if (isFirst.ContainsKey(ctrl.Monname))
                    {
                        // Marking the monitor first again means that once it is restarted,
                        // CheckMon sends a fresh clear notice for it.
                        isFirst[ctrl.Monname] = true;
                    }

                }

                // 監視再開
                if (ctrl.Type == EventControlType.MON_START)
                {
                    if (isStop.ContainsKey(ctrl.Monname))
                    {
                        isStop[ctrl.Monname] = false;
                    }

                    if (Common.BackGroundOff(ctrl.Monname))
                    {
                        LogUtilCLP.Trace("Start monitoring. (" + ctrl.Monname + ")");
                        // isOnlyCollect is cleared only when BackGroundOff returns true. Nothing
                        // in this code sets it back to true after startup, including MON_STOP.
                        isOnlyCollect = false;
                    }
                }

                // 分析要求
                if (ctrl.Type == EventControlType.ANALYZE)
                {
                    // 分析
                    if (collectList.Count != 0)
                    {
                        // This only updates analyzeException. Notices are produced only in the
                        // loop's timed analysis step, which runs Analyze again first.
                        Analyze();
                    }
                }

                // 終了要求
                if (ctrl.Type == EventControlType.STOP)
                {

                    // STOP only sets isEnd. The rest of this batch is still handled, and the loop
                    // exits at the check right after EventOperation returns.
                    isEnd = true;
                }
            }

            // イベント制御ファイルを削除する
            EventControl.AllDeleteFile();
        }

        /// <summary>
        /// 収集処理
        /// </summary>
        private void Collect()
        {
            // Runs each collect operation in turn, each limited by CollectOperationTimeOut, then
            // reads every TableName table and stores them together as one timestamped CollectInfo.
            // A timeout or failure in any operation abandons the whole pass without storing
            // anything, so a sample is either complete or absent.
            LogUtilCLP.Trace("SRMMonitor Collect " + Resource.MethodStart);

            var tables = new Dictionary<string, List<ITable>>();
            // 監視情報を収集する
            foreach (ICollect collect in SRMOperationFactory.Collect())
            {
                collect.InvokeAsync();
                // The wait is limited by the timeout. IsCompleted is checked afterwards because
                // the wait returning does not by itself mean the operation finished.
                collect.WaitAsync(Properties.Settings.Default.CollectOperationTimeOut);

                // タイムアウトしたらコレクトのキャンセルをする
                if (!collect.IsCompleted)
                {
                    // A timed-out operation is cancelled, and the operations after it in the list
                    // are not run on this pass.
                    collect.CancelAsync();
                    LogUtilCLP.Trace(Resource.CollectCancel);
                    LogUtilCLP.Trace("SRMMonitor Collect " + Resource.MethodEnd);
                    //リトライ処理しない
                    return;
                }

                // 収集に失敗していたら終了する
                if (collect.Exception != null)
                {
                    LogUtilCLP.Trace(collect.Exception.ToString());
                    LogUtilCLP.Trace("SRMMonitor Collect " + Resource.MethodEnd);
                    //リトライ処理しない
                    return;
                }

            }

            // テーブルを収集する
            var tableNames = Enum.GetValues(typeof(TableName));
            foreach (TableName tableName in tableNames)
            {
                // Tables are keyed by the enum member's name, such as "PROCESS" or "SYSTEM", the
                // same keys OutputXml uses to look up the rows.
                tables[tableName.ToString()] = GetCollects(tableName);
            }

            // 収集情報リストにセット
            var time = DateTime.Now;
            collectList.SetCollectList(new CollectInfo(time, tables));

            LogUtilCLP.Trace("SRMMonitor Collect " + Resource.MethodEnd);
        }

        /// <summary>
        /// ディスクキャパシティー収集処理
        /// </summary>
        private void DiskCapacityCollect()
        {
            // Follows the same steps as Collect, but for the disk-capacity operations and the
            // TableNameDiskCapacity tables, and stores into diskCollectList. The same
            // all-or-nothing rule applies.
            LogUtilCLP.Trace("SRMMonitor DiskCapacityCollect " + Resource.MethodStart);

            var tables = new Dictionary<string, List<ITable>>();
            // 監視情報を収集する
            foreach (IDiskCollect collectDiskCapacity in SRMOperationFactory.CollectDiskCapacity())
            {
                collectDiskCapacity.InvokeAsync();
                collectDiskCapacity.WaitAsync(Properties.Settings.Default.CollectOperationTimeOut);

                // タイムアウトしたらコレクトのキャンセルをする
                if (!collectDiskCapacity.IsCompleted)
                {
                    collectDiskCapacity.CancelAsync();
                    LogUtilCLP.Trace(Resource.CollectCancel);
                    LogUtilCLP.Trace("SRMMonitor DiskCapacityCollect " + Resource.MethodEnd);
                    //リトライ処理しない
                    return;
                }

                // 収集に失敗していたら終了する
                if (collectDiskCapacity.Exception != null)
                {
                    LogUtilCLP.Trace(collectDiskCapacity.Exception.ToString());
                    LogUtilCLP.Trace("SRMMonitor DiskCapacityCollect " + Resource.MethodEnd);
                    //リトライ処理しない
                    return;
                }

            }

            // テーブルを収集する
            var tableNamesDiskCapacity = Enum.GetValues(typeof(TableNameDiskCapacity));
            foreach (TableNameDiskCapacity tableName in tableNamesDiskCapacity)
            {
                // The key is the member name "DISKMONCAPACITY", which OutputXmlDiskCapacity reads
                // back. It is added for every stored sample, even when its list is empty.
                tables[tableName.ToString()] = GetDiskCapacityCollects(tableName);
            }

            // 収集情報リストにセット
            var time = DateTime.Now;
            diskCollectList.SetCollectList(new CollectInfo(time, tables));

            LogUtilCLP.Trace("SRMMonitor DiskCapacityCollect " + Resource.MethodEnd);
        }

        /// <summary>
        /// 分析処理
        /// </summary>
        private void Analyze()
        {
            // Analyzes the newest entries from collectList, limited by AnalyzeOperationTimeOut. It
            // is called from the timed loop step, from ANALYZE events, before the WMI-limit exit
            // and from Unload, and each call overwrites the shared analyzeException.
            LogUtilCLP.Trace("SRMMonitor Analyze " + Resource.MethodStart);
            var analyze = SRMOperationFactory.Analyze(collectList.GetNewCollectList());
            analyze.InvokeAsync();
            analyze.WaitAsync(Properties.Settings.Default.AnalyzeOperationTimeOut);

            // タイムアウトしたら解析のキャンセルをする
            if (!analyze.IsCompleted)
            {
                analyze.CancelAsync();
                LogUtilCLP.Trace(Resource.AnalyzeCancel);
                LogUtilCLP.Trace("SRMMonitor Analyze " + Resource.MethodEnd);

                return;
            }

            analyzeException = analyze.Exception;

            LogUtilCLP.Trace("SRMMonitor Analyze " + Resource.MethodEnd);
        }

        /// <summary>
        /// ディスク分析処理
        /// </summary>
        private void DiskAnalyze()
        {
            LogUtilCLP.Trace("SRMMonitor DiskAnalyze " + Resource.MethodStart);
            // Analyzes the newest disk-capacity entries under the same timeout, and updates
            // diskAnalyzeException only when the operation completes.
            var analyze = SRMOperationFactory.DiskAnalyze(diskCollectList.GetNewCollectList());
            analyze.InvokeAsync();
            analyze.WaitAsync(Properties.Settings.Default.AnalyzeOperationTimeOut);

            // タイムアウトしたら解析のキャンセルをする
            if (!analyze.IsCompleted)
            {
                analyze.CancelAsync();
                LogUtilCLP.Trace(Resource.AnalyzeCancel);
                LogUtilCLP.Trace("SRMMonitor DiskAnalyze " + Resource.MethodEnd);

                return;
            }

            diskAnalyzeException = analyze.Exception;

            LogUtilCLP.Trace("SRMMonitor DiskAnalyze " + Resource.MethodEnd);
        }

        // アクション実施
        private void Action(AnalyseException ex, HaSrmAnalyze haSrmAnalyzeConfig)
        {
            // Builds an action operation from all the results in ex (process results, system
            // result, disk results and disk-capacity results) plus one resource's configuration,
            // then checks every 100 ms until it completes or isEnd is set. When isEnd ends the
            // wait, the action may still be running and its Exception is read as it stands.
            // Failures are traced, not rethrown.
            LogUtilCLP.Trace("SRMMonitor Action " + Resource.MethodStart);

            // The dictionary values are copied into a list, so the operation receives the process
            // results as a list in the dictionary's enumeration order.
            var action = SRMOperationFactory.Action(new List<AnalyzeResult>(ex.AnalyzeResultDict.Values), ex.AnalyzeSystemResult, ex.AnalyzeDiskResultList, ex.AnalyzeDiskCapacityResultList, haSrmAnalyzeConfig);
            action.InvokeAsync();
            //完了するまで待つ
            while (true)
            {
                if (action.IsCompleted || isEnd)
                {
                    break;
                }
                Thread.Sleep(100);
            }

            if (action.Exception != null)
            {
                LogUtilCLP.Trace(action.Exception.ToString());
            }

            LogUtilCLP.Trace("SRMMonitor Action " + Resource.MethodEnd);
        }

        /// <summary>
        /// テーブルデータ抽出
        /// </summary>
        /// <param name="tableName">テーブル名</param>
        /// <returns></returns>
        private List<ITable> GetCollects(TableName tableName)
        {
            // Enumerates the DAO that matches tableName and returns its rows as ITable. A
            // TableName with no case here returns an empty list.
            LogUtilCLP.Trace("SRMMonitor GetCollects " + Resource.MethodStart);

            var tables = new List<ITable>();
            switch (tableName)
            {
                case TableName.PROCESS:
                    var processDao = new Dao.Process();
                    tables = CopyCollects(processDao.Enumerate());
                    break;

                case TableName.SYSTEM:
                    var osDao = new Dao.OSystem();
                    tables = CopyCollects(osDao.Enumerate());
                    break;

                case TableName.PERFPROC:
                    var perProcProcessDao = new Dao.PerfProcProcess();
                    tables = CopyCollects(perProcProcessDao.Enumerate());
                    break;

                case TableName.PERFOS:
                    var perfOSSystemDao = new Dao.PerfOSSystem();
                    tables = CopyCollects(perfOSSystemDao.Enumerate());
                    break;

                case TableName.PERFCPU:
                    var perOSProcessorDao = new Dao.PerfOSProcessor();
                    tables = CopyCollects(perOSProcessorDao.Enumerate());
                    break;
                case TableName.DISK:
                    var diskDao = new Dao.Disk();
                    tables = CopyCollects(diskDao.Enumerate());
                    break;
            }

            LogUtilCLP.Trace("SRMMonitor GetCollects " + Resource.MethodEnd);

            return tables;
        }

        /// <summary>
        /// テーブルデータ抽出
        /// </summary>
        /// <param name="tableNameDiskCapacity">テーブル名</param>
        /// <returns></returns>
        private List<ITable> GetDiskCapacityCollects(TableNameDiskCapacity tableNameDiskCapacity)
        {
            // Only DISKMONCAPACITY is handled, and any other value gives an empty list.
            LogUtilCLP.Trace("SRMMonitor GetDiskCapacityCollects " + Resource.MethodStart);

            var tables = new List<ITable>();

            if (tableNameDiskCapacity == TableNameDiskCapacity.DISKMONCAPACITY)
            {
                var diskMonCapacityDao = new Dao.DiskMonCapacity();
                tables = CopyCollects(diskMonCapacityDao.Enumerate());
            }
            LogUtilCLP.Trace("SRMMonitor GetDiskCapacityCollects " + Resource.MethodEnd);

            return tables;
        }

        /// <summary>
        /// Copies the rows of any TableBase sequence into a new List&lt;ITable&gt;. The foreach
        /// casts each row to ITable, so every row must implement it. An empty sequence gives an
        /// empty list.
        /// </summary>
        private List<ITable> CopyCollects<T>(IEnumerable<T> tableName) where T : TableBase
        {
            LogUtilCLP.Trace("SRMMonitor CopyCollects " + Resource.MethodStart);
            List<ITable> tables = new List<ITable>();

            foreach (ITable table in tableName)
            {
                tables.Add(table);
            }

            LogUtilCLP.Trace("SRMMonitor CopyCollects " + Resource.MethodEnd);

            return tables;
        }
        /// <summary>
        /// 監視情報資源ファイルを出力する。
        /// </summary>
        public static void OutputXmlDiskCapacity(string outPutPath)
        {
            // Writes every buffered disk-capacity sample as a Monitor element under
            // hasrm_diskcapacity_monitor_list, then empties diskCollectList. The file goes to
            // outPutPath, or, when that directory does not exist, to the install data folder,
            // which is created if needed. On failure the list is restored through AddCollectList
            // and the exception is passed to the caller.
            try
            {
                LogUtilCLP.Trace("SRMMonitor OutputXmlDiskCapacity " + Resource.MethodStart);

                //リストが全部カラだった場合XML出力はなし

                var isParsed = false;
                foreach (CollectInfo collectInfo in diskCollectList.GetAllCollectList())
                {
                    // Indexing throws KeyNotFoundException if a sample lacks the DISKMONCAPACITY
                    // key. DiskCapacityCollect always adds that key, possibly with an empty list.
                    var disks = collectInfo.Collects[TableNameDiskCapacity.DISKMONCAPACITY.ToString()];
                    if (disks.Count > 0)
                    {
                        isParsed = true;
                        break;
                    }
                }

                // When no sample has any drive row, nothing is written and the list is kept rather
                // than cleared, so samples keep building up until one has rows.
                if (!isParsed)
                {
                    LogUtilCLP.Trace(string.Format(Resource.SkipXMLOutput, "hasrm_diskcapacity_monitor_list.xml"));
                    return;
                }

                string filepath;
                if (!Directory.Exists(outPutPath))
                {
                    var installDirectoryPath = Common.GetInstallPath();
                    var outputDataPath = Path.Combine(installDirectoryPath, "data");
                    if (!Directory.Exists(outputDataPath))
                    {
                        Directory.CreateDirectory(outputDataPath);
                    }
                    filepath = Path.Combine(outputDataPath, "hasrm_diskcapacity_monitor_list.xml");
                }
                else
                {
                    filepath = Path.Combine(outPutPath, "hasrm_diskcapacity_monitor_list.xml");
                }

                // The file size and file count limits come from MONITOR_FILE_SIZE and
                // MONITOR_FILE_NUM in the DISKCAPACITY block. A value that int.Parse rejects goes
                // down the catch path, which keeps the samples.
                var xml = new XMLCommon(filepath,
                                          XMLMode.ReadWrite,
                                          int.Parse(ConfigurationFile.HaSrmConfig.GetOptionValue("DISKCAPACITY").GetValue("MONITOR_FILE_SIZE")),
                                          int.Parse(ConfigurationFile.HaSrmConfig.GetOptionValue("DISKCAPACITY").GetValue("MONITOR_FILE_NUM")),
                                          true,
                                          false);

                const string version = "1";

                var hostName = Common.GetHostName();

                var osName = Common.GetOsName();

                // ルート要素開始タグの出力
                xml.SetStartElement("hasrm_diskcapacity_monitor_list");

                // 監視情報要素が子に持つ要素を出力する
                foreach (CollectInfo collectInfo in diskCollectList.GetAllCollectList())
                {                  
                    // この次から子のタグを出力する
                    var disks = collectInfo.Collects[TableNameDiskCapacity.DISKMONCAPACITY.ToString()];

                    //監視時間（Unix時間）
                    var utcTime = collectInfo.Time.ToUniversalTime();
                    // TickTime is the whole number of seconds between the Unix epoch and the
                    // sample time in UTC, with the fraction dropped by the cast. For example, 90.7
                    // s gives 90.
                    var origin = new DateTime(1970, 1, 1, 0, 0, 0);
                    var diff = utcTime - origin;
                    var ticktime = (UInt64)diff.TotalSeconds;

                    //時刻文字列
                    var datetime = collectInfo.Time.ToString("yyyy/MM/dd HH:mm:ss");

                    //タイムゾーン文字列
                    var offset = TimeZoneInfo.Local.GetUtcOffset(collectInfo.Time);
                    var timezone = string.Empty;
                    // For a positive offset, "+" is added before the hours. For example, nine
                    // hours gives "+09:00", while minus five hours formats as "-05" and gives
                    // "-05:00". Minutes use their absolute value, so a negative offset of 3 hours
                    // 30 minutes gives "-03:30".
                    if (offset.Hours >= 0)
                    {
                        timezone = "+";
                    }
                    timezone = timezone + string.Format("{0:d2}:{1:d2}", offset.Hours, Math.Abs(offset.Minutes));

                    // 監視情報要素の開始タグ
                    xml.SetStartElement("Monitor");

                    // ヘッダー情報要素の開始タグ
                    xml.SetStartElement("Header");
                    xml.SetElementString("Version", version);
                    xml.SetElementString("HostName", hostName);
                    xml.SetElementString("OsName", osName);
                    xml.SetElementString("TickTime", ticktime.ToString());
                    xml.SetElementString("DateTime", datetime);
                    xml.SetElementString("TimeZone", timezone);
                    // ヘッダー情報要素の終了タグ
                    xml.SetEndElement();

                    // MountList要素の開始タグ
                    xml.SetStartElement("MountList");

                    // Each row is cast to DiskMonCapacity, so the DISKMONCAPACITY table must hold
                    // only that type.
                    foreach (var tableBase in disks)
                    {
                        var diskMonCapacity = (DiskMonCapacity)tableBase;

                        // Mount要素の開始タグ
                        xml.SetStartElement("Mount");

                        // マウントポイント
                        xml.SetElementString("MountPoint", diskMonCapacity.DriveLetter);
                        // These elements are written empty for every drive. Only MountPoint and
                        // the three size fields carry data.
                        xml.SetElementString("BlockSize", "");
                        xml.SetElementString("FragmentSize", "");
                        xml.SetElementString("TotalBlocks", "");
                        xml.SetElementString("TotalFreeBlocks", "");
                        xml.SetElementString("FreeBlocks", "");
                        xml.SetElementString("TotalInode", "");
                        xml.SetElementString("TotalFreeInode", "");
                        xml.SetElementString("FreeInode", "");
                        xml.SetElementString("FileSystemID", "");
                        xml.SetElementString("MountFlag", "");
                        xml.SetElementString("NameMax", "");
                        xml.SetElementString("DeviceName", "");

                        //ドライブステータスエラー
                        if (!diskMonCapacity.Status)
                        {
                            // A drive whose Status is false still gets all three size elements,
                            // but they are left empty.
                            xml.SetElementString("AvailableFreeSpace", "");
                            xml.SetElementString("TotalFreeSpace", "");
                            xml.SetElementString("TotalSize", "");
                        }
                        else 
                        {
                            // B→KByteに変換する
                            xml.SetElementString("AvailableFreeSpace", (diskMonCapacity.AvailableFreeSpace / 1024).ToString());
                            // For example, 1048576 bytes gives 1024 in each field.
                            xml.SetElementString("TotalFreeSpace", (diskMonCapacity.TotalFreeSpace / 1024).ToString());
                            xml.SetElementString("TotalSize", (diskMonCapacity.TotalSize / 1024).ToString());
                        }
                        // Mount要素の終了タグ
                        xml.SetEndElement();
                    }

                    // This call closes MountList, and the next one closes Monitor.
                    xml.SetEndElement();
                    // 監視情報要素の終了タグ
                    xml.SetEndElement();
                }

                // ファイルを閉じる直前にルート要素の終了タグを出力
                xml.Close("hasrm_diskcapacity_monitor_list");

                // 収集情報を全削除
                diskCollectList.AllClear();
                return;
            }
            catch (Exception ex)
            {
                //書き出しに失敗した場合は、現在保持しているリストを次回も出力する
                diskCollectList.AddCollectList();
                throw ex;
            }
            finally
            {
                LogUtilCLP.Trace("SRMMonitor OutputXmlDiskCapacity " + Resource.MethodEnd);
            }
        }

        /// <summary>
        /// 監視情報資源ファイルを出力する。
        /// </summary>
        public static void OutputXml(string outPutPath)
        {
            // Writes every buffered system and process sample as a Monitor element of
            // hasrm_monitor_list, picking the file location the same way as OutputXmlDiskCapacity,
            // then empties collectList. On failure the list is restored and the exception is
            // passed on. Unlike the disk writer, it writes even when no sample exists. Its
            // TimeZone value is computed once from the current time, not per sample.
            try
            {
                LogUtilCLP.Trace("SRMMonitor OutputXml " + Resource.MethodStart);
                
                string filepath;
                if (!Directory.Exists(outPutPath))
                {
                    var installDirectoryPath = Common.GetInstallPath();
                    var outputDataPath = Path.Combine(installDirectoryPath, "data");
                    if (!Directory.Exists(outputDataPath))
                    {
                        Directory.CreateDirectory(outputDataPath);
                    }
                    filepath = Path.Combine(outputDataPath, "hasrm_monitor_list.xml");
                }
                else
                {
                    filepath = Path.Combine(outPutPath, "hasrm_monitor_list.xml");
                }

                var xml = new XMLCommon(filepath,
                                          XMLMode.ReadWrite,
                                          int.Parse(ConfigurationFile.HaSrmConfig.GetValue("MONITOR_FILE_SIZE")),
                                          int.Parse(ConfigurationFile.HaSrmConfig.GetValue("MONITOR_FILE_NUM")),
                                          true,
                                          false);

                var time = DateTime.Now;
                // offset
                var offset = TimeZoneInfo.Local.GetUtcOffset(time);
                var timezone = string.Empty;
                if (offset.Hours >= 0)
                {
                    timezone = "+";
                }
                timezone = timezone + string.Format("{0:d2}:{1:d2}", offset.Hours, Math.Abs(offset.Minutes));

                // ルート要素開始タグの出力
                xml.SetStartElement("hasrm_monitor_list");

                // 監視情報要素が子に持つ要素を出力する
                foreach (CollectInfo collectInfo in collectList.GetAllCollectList())
                {
                    // 監視情報要素の開始タグ
                    xml.SetStartElement("Monitor");

                    // この次から子のタグを出力する
                    var oss = collectInfo.Collects[TableName.SYSTEM.ToString()];
                    // Each SYSTEM row writes its own Header and System element, so a sample with
                    // no SYSTEM row gets neither, yet still gets its User and ProcessList
                    // elements.
                    foreach (var tableBase in oss)
                    {
                        var os = (OSystem)tableBase;

                        //監視時間（Unix時間）
                        var tickTime = os.TickTime;

                        //時刻文字列
                        //コレクト時間を利用
                        var dateTime = os.CollectTime;

                        const string version = "1";



                        // HEAD要素の開始タグ
                        xml.SetStartElement("Header");
                        // バージョン
                        xml.SetElementString("Version", version);
                        // ホスト名
                        xml.SetElementString("HostName", os.CSName);
                        // OS名
                        xml.SetElementString("OsName", os.Caption);
                        // 時刻
                        xml.SetElementString("TickTime", tickTime);
                        // 時刻文字列
                        xml.SetElementString("DateTime", dateTime);
                        // タイムゾーン
                        xml.SetElementString("TimeZone", timezone);
                        // HEAD要素の終了タグ
                        xml.SetEndElement();

                        // SYSTEM要素の開始タグ
                        xml.SetStartElement("System");

                        // CPU要素の開始タグ
                        xml.SetStartElement("CPU");

                        // CPU数
                        xml.SetElementString("Count", os.CPUCount.ToString());

                        // CPU使用率
                        xml.SetElementString("Utilization", os.CPUUtilization.ToString());

                        // CPU TOTAL要素
                        xml.SetStartElement("Total");
                        // Elements such as Total and User under CPU are written with no content,
                        // which keeps the layout fixed while only Count and Utilization carry
                        // values.
                        xml.SetEndElement();

                        // CPU USER要素
                        xml.SetStartElement("User");
                        xml.SetEndElement();

                        // CPU NICE要素
                        xml.SetStartElement("Nice");
                        xml.SetEndElement();

                        // CPU SYSTEM要素
                        xml.SetStartElement("System");
                        xml.SetEndElement();

                        // CPU IDLE要素
                        xml.SetStartElement("Idle");
                        xml.SetEndElement();

                        // CPU IOWAIT要素
                        xml.SetStartElement("IOWait");
                        xml.SetEndElement();

                        // CPU INTR要素
                        xml.SetStartElement("Intr");
                        xml.SetEndElement();

                        // CPU SOFTINTR要素
                        xml.SetStartElement("SoftIntr");
                        xml.SetEndElement();

                        // CPU STEAL要素
                        xml.SetStartElement("Steal");
                        xml.SetEndElement();

                        // CPU要素の終了タグ
                        xml.SetEndElement();

                        // MEMORY要素の開始タグ
                        xml.SetStartElement("Memory");

                        // MEMORYTOTALSIZE
                        xml.SetElementString("TotalSize",
                                               os.TotalVisibleMemorySize.ToString());

                        // MEMORYCURRENTSIZE
                        xml.SetElementString("CurrentSize",
                                               os.MemoryCurrentSize.ToString());


                        // MEMORYBUFSIZE
                        xml.SetStartElement("BufSize");
                        // BufSize, like the empty CPU children, is kept as an element with no
                        // value.
                        xml.SetEndElement();

                        // Memory要素の終了タグ
                        xml.SetEndElement();


                        // SWAP要素の開始タグ
                        xml.SetStartElement("Swap");
                        // SWAPTOTALSIZE
                        xml.SetElementString("TotalSize",
                                               os.SizeStoredInPagingFiles.ToString());

                        // SWAPCURRENTSIZE
                        xml.SetElementString("CurrentSize",
                                               os.SwapCurrentSize.ToString());
                        // SWAP要素の終了タグ
                        xml.SetEndElement();

                        // THREAD要素の開始タグ
                        xml.SetStartElement("Thread");

                        // THREADLIMIT
                        xml.SetElementString("LimitSize", "16581375");

                        // THREADCURRENTSIZE
                        xml.SetElementString("CurrentSize",
                                               os.ThreadCurrentCount.ToString());
                        // THREADAD要素の終了タグ
                        xml.SetEndElement();


                        // FILE要素の開始タグ
                        xml.SetStartElement("File");

                        // FILELIMIT
                        xml.SetElementString("LimitSize", "16581375");

                        // FILECURRENTSIZE
                        xml.SetElementString("CurrentSize",
                                               os.FileCurrentCount.ToString());
                        // FILELIMIT-INODE
                        xml.SetStartElement("LimitiNode");
                        xml.SetEndElement();

                        // FILECURRENT-INODE
                        xml.SetStartElement("CurrentiNode");
                        xml.SetEndElement();

                        // FILE要素の終了タグ
                        xml.SetEndElement();

                        // PROCESSCURRENTCOUNT要素の開始タグ
                        xml.SetStartElement("Process");

                        // NUMBEROFPROCESSES
                        xml.SetElementString("CurrentCount",
                                               os.NumberOfProcesses.ToString());
                        // PROCESSCURRENTCOUNT要素の終了タグ
                        xml.SetEndElement();

                        // SYSTEM要素の終了タグ
                        xml.SetEndElement();
                    }

                    // USER要素の開始タグ
                    xml.SetStartElement("User");

                    // USER要素の終了タグ
                    xml.SetEndElement();

                    // PROCESSLIST要素の開始タグ
                    xml.SetStartElement("ProcessList");

                    // プロセス情報要素が子の場合に持つ要素を出力する
                    // この次から子のタグを出力する
                    var processes = collectInfo.Collects[TableName.PROCESS.ToString()];
                    // Each PROCESS row becomes one Process element. Rows are cast to Process, so
                    // the table must hold only that type.
                    foreach (var tableBase in processes)
                    {
                        var process = (Process)tableBase;

                        // PROCESS要素の開始タグ
                        xml.SetStartElement("Process");

                        // プロセス番号
                        xml.SetElementString("PID",
                             process.ProcessId.ToString());

                        // 親プロセス番号
                        xml.SetElementString("PPID",
                             process.ParentProcessId.ToString());

                        // プロセスグループ番号
                        xml.SetStartElement("GID");
                        xml.SetEndElement();

                        // プロセスシグナル
                        xml.SetStartElement("Stat");
                        xml.SetEndElement();

                        // プロセス優先度
                        xml.SetElementString("priority",
                                               process.Priority.ToString());

                        // プロセス生成時刻

                        //取得データに不備あり（0x80041017）
                        string createTime;

                        // The first fourteen characters are read as a YYYYMMDDhhmmss timestamp and
                        // rewritten as "YYYY/MM/DD hh:mm:ss". A shorter value becomes an empty
                        // element, so Substring never reads past the end.
                        if (process.CreationDate.Length >= 14)
                        {
                            createTime = process.CreationDate.Substring(0, 4) +
                            "/" +
                            process.CreationDate.Substring(4, 2) +
                            "/" +
                            process.CreationDate.Substring(6, 2) +
                            " " +
                            process.CreationDate.Substring(8, 2) +
                            ":" +
                            process.CreationDate.Substring(10, 2) +
                            ":" +
                            process.CreationDate.Substring(12, 2);
                        }
                        else
                        {

                            createTime = "";
                        }

                        xml.SetElementString("CreationDate", createTime);


                        // SAMENAMEPROC要素の開始タグ
                        xml.SetStartElement("SameNameProc");

                        // 同名プロセス起動数
                        xml.SetElementString("CurrentCount",
                                               process.SameNameProcCount.ToString());
                        // SAMENAMEPROC要素の終了タグ
                        xml.SetEndElement();

                        // CPU要素の開始タグ
                        xml.SetStartElement("CPU");

                        // プロセスCPU使用率
                        xml.SetElementString("Utilization",
                                               process.CPUUtilization.ToString());

                        xml.SetElementString("UserTime",
                                          process.UserModeTime.ToString());

                        xml.SetElementString("SystemTime",
                                               process.KernelModeTime.ToString());
                        // CPU要素の終了タグ
                        xml.SetEndElement();

                        // MEMORY要素の開始タグ
                        xml.SetStartElement("Memory");

                        // プロセスメモリ使用量
                        xml.SetElementString("PhysicalSize",
                                               process.WorkingSetSize.ToString());

                        // プロセスメモリ使用量（バーチャル）
                        xml.SetElementString("VirtualSize",
                                               process.VirtualSize.ToString());

                        // プロセスページインアウト（メジャー）
                        xml.SetStartElement("majflt");
                        xml.SetEndElement();

                        // プロセスページインアウト（マイナー）
                        xml.SetStartElement("minflt");
                        xml.SetEndElement();

                        // プロセスページフォルト数
                        xml.SetElementString("pagefaults",
                                               process.PageFaults.ToString());

                        // MEMORY要素の終了タグ
                        xml.SetEndElement();

                        // USER要素の開始タグ
                        xml.SetStartElement("User");

                        // プロセスユーザー番号
                        xml.SetElementString("UID",
                                               process.UserId.ToString());

                        // プロセスユーザー名
                        xml.SetElementString("UName",
                                               process.UserName);
                        // USER要素の終了タグ
                        xml.SetEndElement();

                        // THREAD要素の開始タグ
                        xml.SetStartElement("Thread");

                        // プロセススレッド数
                        xml.SetElementString("CurrentCount",
                                               process.ThreadCount.ToString());
                        // THREAD要素の終了タグ
                        xml.SetEndElement();

                        // FILE要素の開始タグ
                        xml.SetStartElement("File");

                        xml.SetElementString("CurrentCount",
                                               process.HandleCount.ToString());
                        // FILE要素の終了タグ
                        xml.SetEndElement();

                        // IO要素の開始タグ
                        xml.SetStartElement("IO");

                        // プロセスIO(その他操作回数)
                        xml.SetElementString("OtherOperationCount",
                                               process.OtherOperationCount.ToString());

                        // プロセスIO(その他IO処理バイト数)
                        xml.SetElementString("OtherTransferCount",
                                               process.OtherTransferCount.ToString());

                        // プロセスIO(読み込み回数)
                        xml.SetElementString("ReadOperationCount",
                                               process.ReadOperationCount.ToString());

                        // プロセスIO(読み込みバイト数)
                        xml.SetElementString("ReadTransferCount",
                                               process.ReadTransferCount.ToString());

                        // プロセスIO(書き込み回数)
                        xml.SetElementString("WriteOperationCount",
                                               process.WriteOperationCount.ToString());

                        // プロセスIO(書き込みバイト数)
                        xml.SetElementString("WriteTransferCount",
                                               process.WriteTransferCount.ToString());
                        // IO要素の終了タグ
                        xml.SetEndElement();

                        String pName;
                        // The argument string is appended to the full name with no separator
                        // added, so any spacing must already be in ProcessArgument.
                        // ProcessArgument must not be null, since its Length is read here.
                        if (process.ProcessArgument.Length != 0)
                        {
                            pName = process.ProcessFullName + process.ProcessArgument;
                        }
                        else
                        {
                            pName = process.ProcessFullName;
                        }

                        // PName is the only field written through SetEncodedElementString rather
                        // than SetElementString.
                        xml.SetEncodedElementString("PName", pName);

                        // PROCESS要素の終了タグ
                        xml.SetEndElement();
                    }

                    // PROCESSLIST要素の終了タグ
                    xml.SetEndElement();

                    // 監視情報要素の終了タグ
                    xml.SetEndElement();
                }

                // ファイルを閉じる直前にルート要素の終了タグを出力
                xml.Close("hasrm_monitor_list");

                // 収集情報を全削除

                collectList.AllClear();
                return;
            }
            catch (Exception ex)
            {
                //書き出しに失敗した場合は、現在保持しているリストを次回も出力する
                collectList.AddCollectList();
                throw ex;
            }
            finally
            {
                LogUtilCLP.Trace("SRMMonitor OutputXml " + Resource.MethodEnd);
            }
        }

        /// <summary>
        /// WMIエラー情報の初期化処理
        /// </summary>
        private void WmiErrFlgInit()
        {
            // Creates one WMI error record for each CollectCoreWmiName value, then updates it with
            // the class name and both error flags set to false. The loop's WMI check later reads
            // these records by the same class names.
            daoWMIErr = new Dao.WMIErr();
            var coreWmiNames = Enum.GetValues(typeof(CollectCoreWmiName));
            foreach (CollectCoreWmiName collectCoreWmiName in coreWmiNames)
            {
                var wmiErr = new WMIErr();
                daoWMIErr.Create(wmiErr);
                wmiErr.WmiClassName = collectCoreWmiName.ToString();
                wmiErr.ErrSituation.OldErrorFlag = false;
                wmiErr.ErrSituation.ErrorFlag = false;
                daoWMIErr.Update(wmiErr);
            }
        }

        /// <summary>
        /// 推移グラフ情報取得スレッドを起動する
        /// </summary>
        /// <returns>true : 正常終了、false : 異常終了</returns>
        private bool StatInfoTaskStart()
        {
            // Creates the SRAStatInfo object once and reuses it for every run. It starts MainLoop
            // on a thread-pool task only when no task is held, and returns false only if creating
            // or starting throws.
            try
            {
                if (statInfo == null)
                {
                    statInfo = new SRAStatInfo();
                }

                if (statInfoTask == null)
                {
                    statInfoTask = Task.Run(() =>
                    {
                        statInfo.MainLoop();
                    });
                }
                return true;
            }
            catch (Exception e)
            {
                LogUtilCLP.Trace(Resource.FailedStartStatInfoTask, e);
                return false;
            }
        }

        /// <summary>
        /// 推移グラフ情報取得スレッドが実行中で終了要求されてたら推移グラフ情報取得スレッドを停止する
        /// </summary>
        private void StatInfoTaskStop()
        {
            // Asks a running task to end through SetIsEnd(true). When the task has finished or was
            // never started, nothing happens, so statInfo is not used while it is still null.
            if (!IsCompletedStatInfoTask())
            {
                // 推移グラフ情報取得処理に終了要求を出す
                statInfo.SetIsEnd(true);
            }
        }

        /// <summary>
        /// 推移グラフ情報取得スレッドが実行中か判定する
        /// </summary>
        /// <returns>true : 終了、false : 実行中</returns>
        private bool IsCompletedStatInfoTask()
        {
            // A null task counts as completed, so the loop can start a new run and
            // StatInfoTaskStop has nothing to stop.
            if (statInfoTask != null && !statInfoTask.IsCompleted)
            {
                // 実行中
                return false;
            }

            // 終了
            return true;
        }
    }
}
