/*
 * Serializable bundle of the station list and one data list for each notifier kind: mail, file,
 * web and composer.
 */
using System;
using System.Collections.Generic;
using BrileDor.Inspector;
using BrileDor.Notifiers;

namespace BrileDor.Inspector {
    [Serializable]
    public struct StorageData {
        public List<Station> stationLst;
        public List<MailNotifierData> mailNotifierDataLst;
        public List<FileNotifierData> fileNotifierDataLst;
        public List<WebNotifierData> webNotifierDataLst;
        public List<ComposerNotifierData> composerNotifierDataLst;
    }
}
