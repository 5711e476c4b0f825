namespace BrileDor.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        // Mono writes a setting that was never assigned as an empty value, which then reads back
        // as "" in place of its default; assigning each its own value first keeps them all.
        public override void Save() {
            foreach (global::System.Configuration.SettingsProperty property in this.Properties) {
                this[property.Name] = this[property.Name];
            }
            base.Save();
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Username {
            get {
                return ((string)(this["Username"]));
            }
            set {
                this["Username"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Password {
            get {
                return ((string)(this["Password"]));
            }
            set {
                this["Password"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string licenseStatus {
            get {
                return ((string)(this["licenseStatus"]));
            }
            set {
                this["licenseStatus"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public int checkInterval {
            get {
                return ((int)(this["checkInterval"]));
            }
            set {
                this["checkInterval"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int threadLevel {
            get {
                return ((int)(this["threadLevel"]));
            }
            set {
                this["threadLevel"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool cancelOnPingFailure {
            get {
                return ((bool)(this["cancelOnPingFailure"]));
            }
            set {
                this["cancelOnPingFailure"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string pingIPs {
            get {
                return ((string)(this["pingIPs"]));
            }
            set {
                this["pingIPs"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15")]
        public int requestTimeout {
            get {
                return ((int)(this["requestTimeout"]));
            }
            set {
                this["requestTimeout"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15")]
        public int recvTimeout {
            get {
                return ((int)(this["recvTimeout"]));
            }
            set {
                this["recvTimeout"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15")]
        public int sendTimeout {
            get {
                return ((int)(this["sendTimeout"]));
            }
            set {
                this["sendTimeout"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double connectTimeout {
            get {
                return ((double)(this["connectTimeout"]));
            }
            set {
                this["connectTimeout"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("System")]
        public BrileDor.Inspector.Network.ProxySelection proxySelection {
            get {
                return ((BrileDor.Inspector.Network.ProxySelection)(this["proxySelection"]));
            }
            set {
                this["proxySelection"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string httpProxyHost {
            get {
                return ((string)(this["httpProxyHost"]));
            }
            set {
                this["httpProxyHost"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8080")]
        public decimal httpProxyPort {
            get {
                return ((decimal)(this["httpProxyPort"]));
            }
            set {
                this["httpProxyPort"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool proxyStreamsThroughSystem {
            get {
                return ((bool)(this["proxyStreamsThroughSystem"]));
            }
            set {
                this["proxyStreamsThroughSystem"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool proxyStreamsThroughHttp {
            get {
                return ((bool)(this["proxyStreamsThroughHttp"]));
            }
            set {
                this["proxyStreamsThroughHttp"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool proxyStreams {
            get {
                return ((bool)(this["proxyStreams"]));
            }
            set {
                this["proxyStreams"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1048576")]
        public long maxLogFileSize {
            get {
                return ((long)(this["maxLogFileSize"]));
            }
            set {
                this["maxLogFileSize"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int logLinesMemSize {
            get {
                return ((int)(this["logLinesMemSize"]));
            }
            set {
                this["logLinesMemSize"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10080")]
        public int albumCoverMaxAge {
            get {
                return ((int)(this["albumCoverMaxAge"]));
            }
            set {
                this["albumCoverMaxAge"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("86400")]
        public int timeRange {
            get {
                return ((int)(this["timeRange"]));
            }
            set {
                this["timeRange"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool lockListenerColumn {
            get {
                return ((bool)(this["lockListenerColumn"]));
            }
            set {
                this["lockListenerColumn"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string audioDevice {
            get {
                return ((string)(this["audioDevice"]));
            }
            set {
                this["audioDevice"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool systemTrayIcon {
            get {
                return ((bool)(this["systemTrayIcon"]));
            }
            set {
                this["systemTrayIcon"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool minimizeToTray {
            get {
                return ((bool)(this["minimizeToTray"]));
            }
            set {
                this["minimizeToTray"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool showTaskbar {
            get {
                return ((bool)(this["showTaskbar"]));
            }
            set {
                this["showTaskbar"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PlayStation {
            get {
                return ((bool)(this["PlayStation"]));
            }
            set {
                this["PlayStation"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool startMinimized {
            get {
                return ((bool)(this["startMinimized"]));
            }
            set {
                this["startMinimized"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool notifyOnAccountProblems {
            get {
                return ((bool)(this["notifyOnAccountProblems"]));
            }
            set {
                this["notifyOnAccountProblems"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool notifyOnServerOutage {
            get {
                return ((bool)(this["notifyOnServerOutage"]));
            }
            set {
                this["notifyOnServerOutage"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool notifyOnSilenceDetection {
            get {
                return ((bool)(this["notifyOnSilenceDetection"]));
            }
            set {
                this["notifyOnSilenceDetection"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://licence.product-site.example/refresh")]
        public string licenseServerUrl {
            get {
                return ((string)(this["licenseServerUrl"]));
            }
            set {
                this["licenseServerUrl"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://log.product-site.example/sync")]
        public string onlineLogUrl {
            get {
                return ((string)(this["onlineLogUrl"]));
            }
            set {
                this["onlineLogUrl"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://ws.audioscrobbler.com/2.0/")]
        public string trackInfoUrl {
            get {
                return ((string)(this["trackInfoUrl"]));
            }
            set {
                this["trackInfoUrl"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string webServerAddress {
            get {
                return ((string)(this["webServerAddress"]));
            }
            set {
                this["webServerAddress"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4000")]
        public int webServerPort {
            get {
                return ((int)(this["webServerPort"]));
            }
            set {
                this["webServerPort"] = value;
            }
        }
    }
}
