//------------------------------------------------------------------------------
// 監視処理の設定値（既定値は属性のとおり）
//------------------------------------------------------------------------------

namespace Caltetix.HA.SystemResourceMonitor.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized gives a thread-safe wrapper, so this one instance can be read from several
        /// tasks.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        // 保持する収集情報の最大数
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1440")]
        public int MaxCollectCount {
            get {
                // Read from the application config, or the DefaultSettingValue when the config has
                // none; application-scoped settings cannot be set at run time.
                return ((int)(this["MaxCollectCount"]));
            }
        }
        
        // 収集のタイムアウト（ミリ秒）
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60000")]
        public int CollectOperationTimeOut {
            get {
                // 60000 ms is one minute by default.
                return ((int)(this["CollectOperationTimeOut"]));
            }
        }
        
        // 分析のタイムアウト（ミリ秒）
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60000")]
        public int AnalyzeOperationTimeOut {
            get {
                // Also one minute by default.
                return ((int)(this["AnalyzeOperationTimeOut"]));
            }
        }
        
        // WMI エラーの連続回数の上限
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int MaxWMIErrorCount {
            get {
                return ((int)(this["MaxWMIErrorCount"]));
            }
        }
        
        // 監視ループの連続エラー回数の上限
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int MaxErrorCount {
            get {
                return ((int)(this["MaxErrorCount"]));
            }
        }
    }
}
