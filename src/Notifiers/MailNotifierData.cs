/*
 * Stored settings of a mail notifier: the shared notifier fields plus sender, recipient, subject,
 * server, login, address, template, an SSL flag and the server port.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace BrileDor.Notifiers
{
    public struct MailNotifierData
    {
        public string Type;
        public List<Guid> stationGuid;
        public bool[] conditions;
        public bool suppressDuplicates;

        public string emailFrom;
        public string emailTo;
        public string emailSubject;
        public string emailServer;
        public string emailUsername;
        public string emailPassword;
        public string emailAddress;
        public string emailTemplate;
        public bool emailSSL;
        public int emailServerPort;
    }
}
