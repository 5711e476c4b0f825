/*
 * Paints a horizontal LED bar meter for one or more channels, each drawn as its own strip stacked
 * from top to bottom. Callers set a level per channel, either as a raw sample peak or in dBV. The
 * level is turned into a count of lit LEDs stored in ledOn, and the control is invalidated. The
 * paint handler then draws every LED slot as a dim outline and fills the lit ones. numLED, the
 * number of slots that fit the width, is computed in the constructor and again on every Resize.
 * All level conversions scale against it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Un4seen.Bass;
using Un4seen.Bass.Misc;



namespace BrileDor.CustomControls
{
	/// <summary>
	/// LED style audio level meter.
	/// </summary>
	public class AudioMeter : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Filled brushes paint lit LEDs. The dim pens outline unlit ones, and GrayLED replaces
        /// them all while the control is disabled.
        /// </summary>
        private SolidBrush GreenFilledLED;
        private SolidBrush YellowFilledLED;
        private SolidBrush RedFilledLED;
        private Pen GreenLED;
        private Pen YellowLED;
        private Pen RedLED;
        private Pen GrayLED;


        /// <summary>
        /// Pixel spacing; the constructor later overrides LEDMargin and LEDWidth with 2 and 4.
        /// </summary>
        private int LEDMargin = 5;
        private int LEDWidth = 10;
        private int ChannelMargin = 2;
        private int MeterMargin = 3;
        /// <summary>
        /// Parallel lists with one entry per channel, kept the same length by ChannelCount. ledOn
        /// holds how many LEDs are lit on each channel.
        /// </summary>
        private List<int> rawLevel;
        private List<double> dbvLevel;
        private List<int> ledOn;

        private int channelCount = 1;
        private int numLED = 0;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Raw Level of us in the Left Channel
        /// </summary>
        public int RawLevel 
        {
            // Reads channel 0 only; with zero channels it throws instead of returning a default.
            get 
            {
                if (rawLevel.Count > 0)
                    return rawLevel[0];
                else
                    throw new Exception("Channel Count is 0"); 
            } 
            // Applies the same level to every channel, so it is the way to set or clear all strips
            // at once.
            set 
            {
                if (rawLevel.Count < 1)
                    throw new Exception("Channel Count is 0");
                for (int index = 0; index < rawLevel.Count; ++index)
                {
                    rawLevel[index] = value;
                    ledOn[index] = convertRawLevelToLED(rawLevel[index]);
                }

                this.Invalidate(); 
            } 
        }

        /// <summary>
        /// Channel Count of us
        /// </summary>
        public int ChannelCount
        {
            get { return this.channelCount; }
            set
            {
                // Resetting rebuilds all three lists with zeros, so changing the count drops every
                // current level. A value of zero or less leaves them empty.
                this.rawLevel.Clear();
                this.ledOn.Clear();
                this.dbvLevel.Clear();
                for (int index = 0; index < value; ++index)
                {
                    this.rawLevel.Add(0);
                    this.ledOn.Add(0);
                    this.dbvLevel.Add(0);
                }
                this.channelCount = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AudioMeter()
        {
            GreenFilledLED = new System.Drawing.SolidBrush(System.Drawing.Color.Green);
            YellowFilledLED = new System.Drawing.SolidBrush(System.Drawing.Color.Yellow);
            RedFilledLED = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
            GreenLED = new System.Drawing.Pen(System.Drawing.Color.FromArgb(0,100,0));
            YellowLED = new System.Drawing.Pen(System.Drawing.Color.FromArgb(100,100,0));
            RedLED = new System.Drawing.Pen(System.Drawing.Color.FromArgb(100,0,0));
            GrayLED = new System.Drawing.Pen(System.Drawing.Color.Gray);

            this.rawLevel = new List<int>();
            this.ledOn = new List<int>();
            this.dbvLevel = new List<double>();
            // Channels must exist before InitializeComponent, because the designer sets properties
            // and painting reads these lists.
            this.ChannelCount = 1; 
        

            InitializeComponent();
            // The Resize handler is attached only after the designer sets Size, so nothing counts
            // LEDs with the old 10/5 spacing. The loop below counts with 4/2. At width 502, temp
            // starts at 495 and drops by 6 per LED, giving 83 slots.
            LEDMargin = 2;
            LEDWidth = 4;

            // Double-buffered user painting avoids flicker from the frequent Invalidate calls on
            // level updates.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true); 

            int temp = this.Width - LEDWidth - MeterMargin;
            while(temp > 0)
            {
                ++numLED;
                temp = temp - LEDWidth - LEDMargin;
            }
        }

        /// <summary>
        /// Changes he Look of the Control - called for anything 
        /// that needs to be drawn.On Change of color for instance
        /// </summary>
        private void AudioMeter_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // The loop runs over the list length, so with zero channels none of the divisions by
            // channelCount below are reached.
            for (int channel = 0; channel < rawLevel.Count; ++channel)
            {
                //Off Lights
                {
                    int index = 0;
                    // LEDs are laid out from the right edge leftwards, so index 1 is the rightmost
                    // slot.
                    int counter = this.Width - LEDWidth - MeterMargin;
                    while (counter > 0)
                    {
                        ++index;
                        Pen offColor = GreenLED;
                        // Index 1 is red. Index 2 and indices below 45% of numLED are yellow, and
                        // the rest are green. With 83 slots that gives 1 red, 2 to 37 yellow, and
                        // 38 to 83 green, so the warning colours sit at the right end.
                        if (index == 1)
                        {
                            offColor = RedLED;
                        }
                        else if ((index < (numLED * .45)) || index == 2)
                        {
                            offColor = YellowLED;
                        }

                        if (!this.Enabled)
                            offColor = GrayLED;

                        // Each channel gets an equal horizontal strip. With one channel at height
                        // 32, the top is 3 and the height is 32 - 6 - 1 = 25.
                        e.Graphics.DrawRectangle(offColor, counter, MeterMargin + (((this.Height / channelCount) -
                            ((MeterMargin * 2) / channelCount) + ChannelMargin) * channel),
                            LEDWidth, ((this.Height / channelCount) - ((MeterMargin * 2) / channelCount) - (channelCount > 1 ? ChannelMargin /
                            (channelCount - 1) : channelCount)));

                        counter = counter - LEDWidth - LEDMargin;
                    }
                }

                if (this.Enabled)
                {
                    int index = 0;
                    int counter = this.Width - LEDWidth - MeterMargin;
                    while (counter > 0)
                    {
                        ++index;
                        // Lit LEDs are the ledOn highest indices, which is the leftmost run, so
                        // the bar grows from the left towards red. With numLED 83 and ledOn 10,
                        // indices 74 to 83 light. A count at or above numLED lights every slot.
                        if (index > (numLED - ledOn[channel]))
                        {
                            //OnLights

                            Brush onColor = GreenFilledLED;
                            if (index == 1)
                            {
                                onColor = RedFilledLED;
                            }
                            else if ((index < (numLED * .45)) || index == 2)
                            {
                                onColor = YellowFilledLED;
                            }

                            e.Graphics.FillRectangle(onColor, counter, MeterMargin + (((this.Height / channelCount) -
                              ((MeterMargin * 2) / channelCount) + ChannelMargin) * channel),
                              LEDWidth, ((this.Height / channelCount) - ((MeterMargin * 2) / channelCount) - (channelCount > 1 ? ChannelMargin /
                              (channelCount - 1) : channelCount)));
                        }

                        counter = counter - LEDWidth - LEDMargin;
                    }
                }
            }
        }

        /// <summary>
        /// Converts raw Integer value from Bass into a positive VU Meter Step for display
        /// </summary>
        private int convertRawLevelToLED(int RawLevel)
        {
            // Scales a 16-bit peak against 32768 and rounds up. With 83 slots, 16384 gives ceil(82
            // × 0.5) = 41. Zero gives 0 and negative input gives none lit.
            double percent = Convert.ToDouble(RawLevel) / 32768;
            if (RawLevel == 32768)
                return numLED; //Max, slight optimization

            return Convert.ToInt32(Math.Ceiling((numLED - 1) * percent));
        }

        /// <summary>
        /// Converts a dBV level into a positive VU Meter Step for display
        /// </summary>
        private int convertDBvToLED(double dbv)
        {
            // Maps -70 to 0 dBV linearly onto the slots after negating. With 83 slots, -35 gives
            // ceil(82 × 0.5) = 41. Negative infinity returns 0, and values below -70 give a
            // negative count, which lights nothing.
            dbv = dbv * -1;
            double percent = dbv / 70.0;
            percent = 1 - percent;
            if (dbv == 0)
                return numLED; //Max, slight optimization
            if (dbv == double.PositiveInfinity)
                return 0;//Minimum, slight optimization


            return Convert.ToInt32(Math.Ceiling((numLED - 1) * percent));
        }


        /// <summary>
        /// Setter for the LED light of the VU Meter
        /// </summary>
        /// <param name="channel">0 for left, 1 for right</param>
        /// <param name="RawLevel">Raw level from Bass</param>
        public void SetChannelRawLevel(int channel, int RawLevel)
        {
            // Only the upper bound is checked here. A negative channel is caught by the list
            // indexer.
            if (this.rawLevel.Count <= channel)
                throw new ArgumentOutOfRangeException("Channel Paramter is Invalid");

            this.rawLevel[channel] = RawLevel;

            this.ledOn[channel] = convertRawLevelToLED(RawLevel);
            this.Invalidate();
        }

        /// <summary>
        /// Setter for the LED light of the VU Meter
        /// </summary>
        /// <param name="channel">0 for left, 1 for right</param>
        /// <param name="dbv">Level in dBV</param>
        public void SetChannelDBvLevel(int channel, double dbv)
        {
            if (this.rawLevel.Count <= channel)
                throw new ArgumentOutOfRangeException("Channel Paramter is Invalid");
            this.dbvLevel[channel] = dbv;
            this.ledOn[channel] = convertDBvToLED(dbv);
            this.Invalidate();
        }




        /// <summary>
        /// Occures when Control is resized
        /// </summary>
        private void AudioMeter_Resize(object sender, System.EventArgs e)
        {
            // Recounts slots for the new width with the same loop as the constructor. Stored ledOn
            // counts are not rescaled, so they apply to the new slot count from the next paint.
            numLED = 0;
            int temp = this.Width - LEDWidth - MeterMargin;
            while (temp > 0)
            {
                ++numLED;
                temp = temp - LEDWidth - LEDMargin;
            }
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// AudioMeter
			// 
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(32)))), ((int)(((byte)(0)))));
			this.Name = "AudioMeter";
			this.Size = new System.Drawing.Size(502, 25);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.AudioMeter_Paint);
            this.Resize += new System.EventHandler(this.AudioMeter_Resize);
            this.ResumeLayout(false);
		}
        #endregion
	}
}
