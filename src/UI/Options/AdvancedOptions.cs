using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Configuration;
using BrileDor.Properties;

namespace BrileDor.UI.Options
{
    /// <summary>
    /// Provides support for general application options.
    /// </summary>
    public class AdvancedOptions : PropertyPage
    {
        /// <summary>
        /// Regular Settings
        /// </summary>
        private SettingsPropertyValueCollection instSettings;
        /// <summary>
        /// Singleton Settings
        /// </summary>
        private readonly object appSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref='AdvancedOptions' /> class.
        /// </summary>
        public AdvancedOptions(object settings)
        {
            // The constructor needs a Settings instance; any other object makes this cast throw.
            instSettings = ((Settings)settings).PropertyValues;
            appSettings = settings;
            // This call is required by the Windows Form Designer.
            InitializeComponent();

            // The grid edits the settings object itself, so changes take effect before OnApply
            // saves them.
            propertyGrid.SelectedObject = settings;
        }

        /// <summary>
        /// Retrieves the displayed text for the tab.
        /// </summary>
        public override string Text
        {
            get
            {
                return "Advanced";
            }
        }

        /// <summary>
        /// Retrieves the image to display to the left of the displayed text.
        /// </summary>
        public override Image Image
        {
            get
            {
                return Resources.AdvancedOptionsPage;
            }
        }

        /// <summary>
        /// Performs any settings storage or other actions required when the <paramref name='tabPage' /> of
        /// options is deselected.
        /// </summary>
        public override bool OnApply()
        {
            // Runs on the control's UI thread through Invoke because OnApply can be called from
            // another thread; the page is disabled while the settings are saved.
            Invoke(new MethodInvoker(()=>
                                         {
                                             this.Enabled = false;
                                         }));

            ((Settings) appSettings).Save();
            Invoke(new MethodInvoker(() => this.Enabled = true));
            return true;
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
        private void InitializeComponent() {
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            // 
            // propertyGrid
            // 
            this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.Size = new System.Drawing.Size(244, 202);
            this.propertyGrid.TabIndex = 1;
            this.propertyGrid.ToolbarVisible = false;
            // 
            // AdvancedOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.propertyGrid);
            this.Name = "AdvancedOptions";
            this.Size = new System.Drawing.Size(244, 202);
            this.ResumeLayout(false);

        }
        public PropertyGrid propertyGrid;

        /// <summary>
        /// Required designer variable.
        /// </summary>

        private IContainer components = null;

        #endregion
    }
}
