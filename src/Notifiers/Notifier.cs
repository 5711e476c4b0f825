/*
 * A base user control for notifiers. It holds the station list, one flag per condition, duplicate
 * suppression, the last trigger time, a status text and a state. NotifierLock guards subclass
 * settings and the editing flag. Subclasses override Type, Process and Save, and the editor calls
 * OnEditorOpening and OnEditorClosing around editing. Name and ConditionsList build comma-joined
 * text for display, and the IXmlSerializable members read and write nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using BrileDor.Inspector;

namespace BrileDor.Notifiers
{
    public class Notifier : System.Windows.Forms.UserControl, IXmlSerializable
    {
        public enum Conditions
        {
            ServerStatusChange = 0,
            StationStatusChange,
            TrackTitleChange,
            ListenerCountChange,
            AirCheckTrigger
        }

        public List<IStation> stationLst;
        /// <summary>
        /// The length is AirCheckTrigger + 1, which is 5. Each flag is indexed by (int)Conditions.
        /// </summary>
        public bool[] conditions = new bool[(int)Notifier.Conditions.AirCheckTrigger + 1];
        public bool suppressDuplicates;

        protected readonly object NotifierLock = new object();
        protected DateTime lastTrigger = DateTime.MinValue;

        protected bool isDone = false;

        protected System.Windows.Forms.ErrorProvider errorValidation;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Matches conditions by index, and ConditionsList relies on the two arrays having the same
        /// order.
        /// </summary>
        private string[] condition_name = {
            "Server Status Change",
            "Station Status Change",
            "Track Title Change",
            "Listener Count Change",
            "Audio Check Result Change"
        };

        public enum NotifierState { Never, Success, Failure };
        public NotifierState State;

        public Notifier() : base()
        {
            this.stationLst = new List<IStation>();
            this.InitializeComponent();

            this.State = NotifierState.Never;
        }

        #region Publicly Accessible Properties
        public List<IStation> Stations
        {
            get { return this.stationLst; }
            set { this.stationLst = value; }
        }

        public TimeSpan LastTrigger
        {
            // TimeSpan.MaxValue marks a notifier that has never been triggered. One triggered 5
            // seconds ago gives about 00:00:05.
            get { return (this.lastTrigger == DateTime.MinValue) ? TimeSpan.MaxValue : DateTime.Now.Subtract(this.lastTrigger); }
        }

        public String Status { get; set; }

        public Boolean IsEditing { get; private set; }
        #endregion
        
        #region GUI Properties
        /// <summary>
        /// Hides the control's Name. Through a Notifier reference it returns the station names
        /// joined, for example "A, B". The foreach casts each entry to Station.
        /// </summary>
        public String Name
        {
            get
            {
                StringBuilder temp = new StringBuilder();
                lock (stationLst)
                {
                    foreach (Station station in stationLst)
                    {
                        if (temp.Length > 0) temp.Append(", ");
                        lock (station)
                        {
                            temp.Append(station.Name);
                        }
                    }
                }
                return temp.ToString();
            }
        }

        public String ConditionsList
        {
            get {
                StringBuilder ret = new StringBuilder();
                // For example, flags at indexes 0 and 2 give "Server Status Change, Track Title
                // Change".
                for (int i = 0; i < this.conditions.Length; i++)
                    if (this.conditions[i])
                    {
                        if (ret.Length > 0) ret.Append(", ");
                        ret.Append(this.condition_name[i]);
                    }
                return ret.ToString();
            }
        }

        public virtual string Type { get { return "N/A"; } }
        #endregion

        #region Loop only functions
        /// <summary>
        /// Polls every 10 ms and checks isDone under NotifierLock. It has no timeout, so it returns
        /// only once isDone is set.
        /// </summary>
        protected void WaitForDone()
        {
            Boolean run = true;
            while (run)
            {
                Thread.Sleep(10);
                lock (NotifierLock)
                {
                    if (this.isDone)
                        run = false;
                }
            }
        }

        public virtual void Process(Station station, Conditions cond) { }

        /// <summary>
        /// Adds the Guid of each of the notifier's stations that the list lacks, so repeated calls
        /// don't duplicate entries.
        /// </summary>
        protected void AddStationGuids(List<Guid> stationGuids)
        {
            lock (stationLst)
            {
                foreach (Station station in stationLst)
                {
                    lock (station)
                    {
                        if (!stationGuids.Contains(station.UniqueID))
                            stationGuids.Add(station.UniqueID);
                    }
                }
            }
        }
        #endregion

        #region Notifier Functions
        public virtual void Save()
        {
        }

        /// <summary>
        /// Removes every error icon that was set by the Validating handlers.
        /// </summary>
        public void ClearError()
        {
            this.errorValidation.Clear();
        }

        public virtual void OnEditorOpening()
        {
            lock (NotifierLock)
            {
                this.IsEditing = true;
            }
        }

        public virtual void OnEditorClosing()
        {
            lock (NotifierLock)
            {
                this.IsEditing = false;
            }
        }
        #endregion
        #region Designer
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.errorValidation = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorValidation)).BeginInit();
            this.SuspendLayout();
            // 
            // errorValidation
            // 
            this.errorValidation.ContainerControl = this;
            // 
            // Notifier
            // 
            this.Size = new System.Drawing.Size(191, 150);
            ((System.ComponentModel.ISupportInitialize)(this.errorValidation)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
        #region Object Functions
        /// <summary>
        /// Removes duplicates and keeps the first occurrence of each in order; for example, [A, B,
        /// A] becomes [A, B]. The copy is taken before the lock is acquired.
        /// </summary>
        private void CleanStationGUIDs()
        {
            List<IStation> newlst = new List<IStation>(this.stationLst);
            lock (this.stationLst)
            {
                this.stationLst.Clear();
                foreach (IStation station in newlst)
                {
                    if (!this.stationLst.Contains(station))
                        this.stationLst.Add(station);
                }
            }
        }
        #endregion
        #region IXmlSerializable Members
        /// <summary>
        /// Both methods have empty bodies, so XML serialization writes no content and reading
        /// restores nothing.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
        }

        public void ReadXml(XmlReader reader)
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }
        #endregion
    }
}
