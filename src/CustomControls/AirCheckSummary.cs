/*
 * A row control that shows one Station's name, a single-channel level meter and a
 * silence-detection icon. The constructor subscribes to the station's level, meta and name events,
 * and TearDown removes those same handlers; until it runs, the station keeps references to this
 * control. Each handler first re-queues itself onto the UI thread. It then updates the label,
 * tooltip, meter or icon. UpdateSilenceState works out the icon from the station's audio-check
 * status, and the Enabled state switches the row between live and greyed-out display.
 */
using System;
using System.Windows.Forms;
using Un4seen.Bass;

namespace BrileDor.CustomControls
{
	/// <summary>
	/// Shows a station's name, audio level and silence detection state.
	/// </summary>
	public class AirCheckSummary : UserControl
	{
        /// <summary>
        /// Set once by the constructor and exposed read-only through Station, so a control stays
        /// bound to one station for its whole life.
        /// </summary>
        private Station stationInst;
        public Station Station
        {
            get { return this.stationInst; }
        }

        #region Constructor/Destructor

        
        /// <summary>
        /// The handlers are subscribed only after InitializeComponent, so a callback can never
        /// reach a child control that has not been created yet.
        /// </summary>
        public AirCheckSummary(Station stationInst)
        {
            this.stationInst = stationInst;
            InitializeComponent();
            stationInst.OnVUCallback += new Station.OnVUUpdate(VUMeterUpdate);
            stationInst.OnMetaCallback += new Station.OnMetaUpdate(MetaUpdate);
            stationInst.OnNameChangedEvent += new Station.NameChangedEvent(StationNameChanged);
        }
        /// <summary>
        /// Removal with freshly created delegates works because delegates to the same instance
        /// method on the same target compare equal.
        /// </summary>
        public void TearDown()
        {
            stationInst.OnVUCallback -= new Station.OnVUUpdate(VUMeterUpdate);
            stationInst.OnMetaCallback -= new Station.OnMetaUpdate(MetaUpdate);
            stationInst.OnNameChangedEvent -= new Station.NameChangedEvent(StationNameChanged);
        }
        #endregion


        #region Eventing

        private delegate void MetaUpdateDelegate(
            Station station, int reason, string payload);
        private void MetaUpdate(
            Station station, int reason, string payload)
        {
            // Station callbacks may arrive off the UI thread and are re-queued onto it.
            // BeginInvoke throws when the control has no window handle, either not yet created or
            // already destroyed (InvokeRequired is then false). The update is then logged and
            // dropped.
            if (this.InvokeRequired || !this.IsHandleCreated)
            {
                try
                {
                    this.BeginInvoke(new MetaUpdateDelegate(MetaUpdate),
                        new object[] { station, reason, payload });
                }
                catch (Exception exc)
                {
                    Logger.Write(exc);
                }
                return;
            }
            // Meta events from any other station are ignored, as are reasons not matched below.
            if(station == stationInst)
            {
                if (reason == (int)Station.MetaCallbackReasons.playbackStoped)
                {
                    detectionState.BackgroundImage =
                        BrileDor.Properties.Resources.silence_disabled;
                    // RawLevel writes the level to every meter channel and repaints, so the bar
                    // empties when playback stops.
                    vuMeter.RawLevel = 0;
                }
                else if (reason == (int)Station.MetaCallbackReasons.restorationEnded)
                {
                    // Restoration ending and failing both re-derive the icon from the station's
                    // current audio-check state rather than picking an image.
                    UpdateSilenceState();
                }
                else if (reason == (int)Station.MetaCallbackReasons.restorationFailed)
                {
                    UpdateSilenceState();
                }
                else if (reason == (int)Station.MetaCallbackReasons.restorationInitiated)
                {
                    detectionState.BackgroundImage =
                        BrileDor.Properties.Resources.silence_detected;
                }
            }   
        }

        private delegate void VUMeterUpdateDelegate(Station stationInst,
            Un4seen.Bass.Misc.DSP_PeakLevelMeter _plm);
        private void VUMeterUpdate(Station stationInst, 
            Un4seen.Bass.Misc.DSP_PeakLevelMeter _plm)
        {
            // Same UI-thread re-queue and drop-on-failure handling as MetaUpdate.
            if (this.InvokeRequired || !this.IsHandleCreated)
            {
                try
                {
                    this.BeginInvoke(new VUMeterUpdateDelegate(VUMeterUpdate),
                        new object[] { stationInst, _plm });
                }
                catch (Exception exc)
                {
                    Logger.Write(exc);
                }
                return;
            }

            
            // While the row is disabled, level updates are discarded, so the meter and icon stay
            // in their greyed state.
            if (this.stationInst == stationInst &&
                this.Enabled == true)
            {
                // Stereo is folded onto the meter's single channel by taking the louder side, e.g.
                // LevelL 12000 and LevelR 20000 give 20000.
                int rawLevel = _plm.LevelL;
                if(rawLevel < _plm.LevelR)
                    rawLevel = _plm.LevelR;
                vuMeter.SetChannelRawLevel(0, rawLevel);
                // Refreshing the icon here makes it track the audio-check state at the rate level
                // callbacks arrive.
                UpdateSilenceState();
            }
        }

        private delegate void StationNameChangedDelegate(
            Station stationInst, string name);
        private void StationNameChanged(Station station, string name)
        {
            if (this.InvokeRequired || !this.IsHandleCreated)
            {
                try
                {
                    this.BeginInvoke(new StationNameChangedDelegate(StationNameChanged),
                        new object[] { station, name });
                }
                catch (Exception exc)
                {
                    Logger.Write(exc);
                }
                return;
            }
            // The label uses AutoEllipsis, so long names are cut short on screen and the tooltip
            // carries the full name.
            this.stationName.Text = name;
            stationNameTip.SetToolTip(this.stationName, stationInst.Name);
        }
        #endregion
        #region Helper Functions

        /// <summary>
        /// Shows silence_not_detected only when the check is Started and succeeding. Enabled,
        /// Restarting, or Started without success show silence_detected. Any other status shows
        /// silence_disabled.
        /// </summary>
        private void UpdateSilenceState()
        {
            if (stationInst.AudioCheckStatus == AudioCheckState.Enabled ||
                stationInst.AudioCheckStatus == AudioCheckState.Started ||
                stationInst.AudioCheckStatus == AudioCheckState.Restarting) 
            {
                if (stationInst.AudioCheckSuccess == true &&
                    stationInst.AudioCheckStatus == AudioCheckState.Started)
                {
                    detectionState.BackgroundImage =
                       BrileDor.Properties.Resources.silence_not_detected;
                }
                else
                {
                    detectionState.BackgroundImage =
                      BrileDor.Properties.Resources.silence_detected;
                }
            }
            else
            {
                detectionState.BackgroundImage =
                    BrileDor.Properties.Resources.silence_disabled;
            }
        }
        #endregion
        #region Widget Bindings

        private void AirCheckSummary_Load(object sender, EventArgs e)
        {
            // Replaces the designer placeholder text and tooltip with the bound station's name.
            stationName.Text = stationInst.Name;
            stationNameTip.SetToolTip(this.stationName, stationInst.Name);

        }
        private void AirCheckSummary_EnabledChanged(object sender, EventArgs e)
        {
            // Disabling the row also disables the child meter, which then paints its LEDs grey
            // with none lit.
            if (this.Enabled == true)
            {
                stationName.BackColor = System.Drawing.Color.Black;
                UpdateSilenceState();
            }
            else
            {
                stationName.BackColor = System.Drawing.Color.Gray;
                detectionState.BackgroundImage =
                    BrileDor.Properties.Resources.silence_disabled;            
            }
        }

        #endregion

        #region Windows Generated

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Child controls created by InitializeComponent; vuMeter is set up with one channel.
        /// </summary>
        private AudioMeter vuMeter;
        private System.Windows.Forms.PictureBox detectionState;
        private System.Windows.Forms.Label stationName;
        private System.Windows.Forms.ToolTip stationNameTip;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    // components owns the ToolTip, so disposing it here releases the tooltip as
                    // well.
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AirCheckSummary));
            this.detectionState = new System.Windows.Forms.PictureBox();
            this.vuMeter = new CustomControls.AudioMeter();
            this.stationName = new System.Windows.Forms.Label();
            this.stationNameTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.detectionState)).BeginInit();
            this.SuspendLayout();
            // 
            // detectionState
            // 
            this.detectionState.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.detectionState.BackColor = System.Drawing.Color.Black;
            this.detectionState.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("detectionState.BackgroundImage")));
            this.detectionState.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.detectionState.InitialImage = ((System.Drawing.Image)(resources.GetObject("detectionState.InitialImage")));
            this.detectionState.Location = new System.Drawing.Point(1069, 3);
            this.detectionState.Name = "detectionState";
            this.detectionState.Size = new System.Drawing.Size(32, 32);
            this.detectionState.TabIndex = 2;
            this.detectionState.TabStop = false;
            // 
            // vuMeter
            // 
            this.vuMeter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vuMeter.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(32)))), ((int)(((byte)(0)))));
            this.vuMeter.ChannelCount = 1;
            this.vuMeter.Location = new System.Drawing.Point(201, 3);
            this.vuMeter.Name = "vuMeter";
            this.vuMeter.RawLevel = 0;
            this.vuMeter.Size = new System.Drawing.Size(862, 32);
            this.vuMeter.TabIndex = 1;
            // 
            // stationName
            // 
            this.stationName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.stationName.AutoEllipsis = true;
            this.stationName.BackColor = System.Drawing.Color.Black;
            this.stationName.ForeColor = System.Drawing.Color.Lime;
            this.stationName.Location = new System.Drawing.Point(3, 3);
            this.stationName.Name = "stationName";
            this.stationName.Size = new System.Drawing.Size(192, 32);
            this.stationName.TabIndex = 3;
            this.stationName.Text = "My Station";
            this.stationName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.stationNameTip.SetToolTip(this.stationName, "My Station");
            // 
            // AirCheckSummary
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.stationName);
            this.Controls.Add(this.detectionState);
            this.Controls.Add(this.vuMeter);
            this.Name = "AirCheckSummary";
            this.Size = new System.Drawing.Size(1104, 38);
            this.Load += new System.EventHandler(this.AirCheckSummary_Load);
            this.EnabledChanged += new System.EventHandler(this.AirCheckSummary_EnabledChanged);
            ((System.ComponentModel.ISupportInitialize)(this.detectionState)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

        #endregion
    }

}
