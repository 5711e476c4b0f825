/*
 * Shows the audio output devices reported by the BASS library in a drop-down and keeps the chosen
 * device id in the settings collection passed in. The constructor reads the saved "audioDevice"
 * value, lists a system-default entry followed by each enabled device, and selects the entry whose
 * id matches. Each change of selection copies the chosen item's id into a field, and OnApply
 * writes that field back under the same key, so the collection is untouched until OnApply runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Configuration;
using System.Windows.Forms;
using BrileDor.Inspector.Audio;
using BrileDor.Properties;
using Un4seen.Bass;

namespace BrileDor.UI.Options
{
    /// <summary>
    /// Provides support for audio options.
    /// </summary>
    public class AudioOptionsPage : PropertyPage
    {
        /// <summary>
        /// The caller's collection; both the read and the write of "audioDevice" go through it, so
        /// the owner of the collection sees the change.
        /// </summary>
        private readonly SettingsPropertyValueCollection instSettings;

        /// <summary>
        /// A device entry that lists no real device; its id "Default" matches the starting value of
        /// audioDevice, and its display name is rewritten when BASS reports a system default
        /// device.
        /// </summary>
        BASS_DEVICEINFO defaultDevice = new BASS_DEVICEINFO
                                                     {
                                                         name = "System Default",
                                                         id = "Default"
                                                     };

        string audioDevice = "Default";

        /// <summary>
        /// Initializes a new instance of the <see cref='AudioOptionsPage' /> class.
        /// </summary>
        public AudioOptionsPage(SettingsPropertyValueCollection settings)
        {
            instSettings = settings;
            // This call is required by the Designer.
            InitializeComponent();

            // The id saved last time; each enabled device id is compared with it below to restore
            // the selection.
            audioDevice = (string)instSettings["audioDevice"].PropertyValue;
            // When loading fails, a message is shown and only the default entry is listed.
            var list = new BASS_DEVICEINFO[0];
            if (!Bass.LoadMe(Player.GetLibPath()))
            {
                MessageBox.Show(this, "Error Loading BASS Audio Library.  You may need to reinstall this application.", "Missing Library");
            }
            else
                list = Bass.BASS_GetDeviceInfos();

            // The default entry goes in first so that index 0 is always the fallback selection.
            comboBoxAudioDevices.Items.Add(defaultDevice);
            BASS_DEVICEINFO selectedDevice = defaultDevice;
            foreach (var device in list)
            {
                // Disabled devices are neither listed nor selectable, so a saved id that belongs
                // to a disabled device falls back to the default entry.
                if (device.IsEnabled)
                {
                    if (device.IsDefault)
                    {
                        // The entry is taken out and inserted again at index 0, so the list shows
                        // the renamed text, for example "System Default (Speakers)", at the top.
                        comboBoxAudioDevices.Items.Remove(defaultDevice);
                        defaultDevice.name = $"System Default ({device.name})";
                        comboBoxAudioDevices.Items.Insert(0, defaultDevice);
                    }
                    comboBoxAudioDevices.Items.Add(device);
                    if (audioDevice == device.id)
                    {
                        selectedDevice = device;
                    }
                }
            }
            // Setting the selection raises SelectedIndexChanged, which copies the item's id into
            // audioDevice; with no match the default entry is chosen, so audioDevice becomes
            // "Default".
            comboBoxAudioDevices.SelectedItem = selectedDevice;
            // Index 0 is the fallback if the item set above is not found in the list.
            if (comboBoxAudioDevices.SelectedIndex < 0)
            {
                comboBoxAudioDevices.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Retrieves the displayed text for the tab.
        /// </summary>
        public override string Text
        {
            get
            {
                return "Audio";
            }
        }

        /// <summary>
        /// Retrieves the image to display to the left of the displayed text.
        /// </summary>
        public override Image Image
        {
            get
            {
                return Resources.options_audio;
            }
        }

        /// <summary>
        /// Performs any settings storage or other actions required when the <paramref name='tabPage' /> of
        /// options is deselected.
        /// </summary>
        public override bool OnApply()
        {
            // This only sets the value in the collection; no save call is made here.
            instSettings["audioDevice"].PropertyValue = audioDevice;
            return true;
        }

        private void ComboBoxAudioDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The cast holds because only BASS_DEVICEINFO items are ever added to this list.
            BASS_DEVICEINFO selectedDevice = (BASS_DEVICEINFO)comboBoxAudioDevices.SelectedItem;
            audioDevice = selectedDevice.id;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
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
            this.AudioCardSection = new System.Windows.Forms.GroupBox();
            this.comboBoxAudioDevices = new System.Windows.Forms.ComboBox();
            this.AudioCardSection.SuspendLayout();
            this.SuspendLayout();
            // 
            // AudioCardSection
            // 
            this.AudioCardSection.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.AudioCardSection.Controls.Add(this.comboBoxAudioDevices);
            this.AudioCardSection.Location = new System.Drawing.Point(3, 5);
            this.AudioCardSection.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.AudioCardSection.Name = "AudioCardSection";
            this.AudioCardSection.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.AudioCardSection.Size = new System.Drawing.Size(379, 492);
            this.AudioCardSection.TabIndex = 1;
            this.AudioCardSection.TabStop = false;
            this.AudioCardSection.Text = "Audio Interface";
            // 
            // comboBoxAudioDevices
            // 
            this.comboBoxAudioDevices.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxAudioDevices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAudioDevices.FormattingEnabled = true;
            this.comboBoxAudioDevices.Location = new System.Drawing.Point(7, 49);
            this.comboBoxAudioDevices.Name = "comboBoxAudioDevices";
            this.comboBoxAudioDevices.Size = new System.Drawing.Size(365, 28);
            this.comboBoxAudioDevices.TabIndex = 0;
            this.comboBoxAudioDevices.SelectedIndexChanged += new System.EventHandler(this.ComboBoxAudioDevices_SelectedIndexChanged);
            // 
            // AudioOptionsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.AudioCardSection);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "AudioOptionsPage";
            this.Size = new System.Drawing.Size(384, 502);
            this.AudioCardSection.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.Windows.Forms.GroupBox AudioCardSection;
        private System.Windows.Forms.ComboBox comboBoxAudioDevices;
        private IContainer components;

        #endregion
    }
}
