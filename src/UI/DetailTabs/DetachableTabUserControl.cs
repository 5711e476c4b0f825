/*
 * Base class for controls that can be shown in a detachable tab and given a station and an
 * optional server through SetStation, which subclasses override. The base SetStation throws, so
 * the class works like an abstract one. The TypeDescriptionProvider attribute makes the designer
 * reflect on and create ConcreteDetachableTabUserControl in its place.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrileDor.Inspector;

namespace BrileDor.UI.DetailTabs
{
    [System.ComponentModel.TypeDescriptionProvider(typeof(ConcreteControlProvider<DetachableTabUserControl, ConcreteDetachableTabUserControl>))]
    public class DetachableTabUserControl : UserControl
    {
        /// <summary>
        /// Public fields; the base class itself never reads or writes them.
        /// </summary>
        public IStation stationInst;
        public IServer serverInst;

        private IContainer components = null;

        // ReSharper disable once UnusedMember.Global
        public DetachableTabUserControl()
        {
            InitializeComponent();
            Dock = DockStyle.Fill;

            BorderStyle = BorderStyle.None;
            // Fills its parent, has no border and paints double-buffered.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        /// <summary>
        /// ControlForm.UpdateStation calls this method; the base version throws
        /// NotImplementedException.
        /// </summary>
        public virtual bool SetStation(IStation station, IServer server = null)
        {
            throw new NotImplementedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DetachableTabUserControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "DetachableTabUserControl";
            this.Size = new Size(275, 134);
            this.ResumeLayout(false);
        }
    }

    // Used by the Visual Studio designer
    internal class ConcreteDetachableTabUserControl : DetachableTabUserControl
    {
        public override bool SetStation(IStation station, IServer server = null)
        {
            throw new NotImplementedException();
        }
    }

    // http://stackoverflow.com/questions/953206/why-am-i-getting-a-license-exception-when-trying-to-instantiate-a-working-demo
    internal class ConcreteControlProvider<TAbstract, TBase> : TypeDescriptionProvider {
        /// <summary>
        /// Wraps the provider already registered for TAbstract, so every other lookup keeps its
        /// default behaviour.
        /// </summary>
        public ConcreteControlProvider()
            : base(TypeDescriptor.GetProvider(typeof(TAbstract))) { }

        /// <summary>
        /// Replaces TAbstract with TBase, and other types pass through unchanged.
        /// </summary>
        public override Type GetReflectionType(Type objectType, Object instance) {
            if (objectType == typeof(TAbstract))
                objectType = typeof(TBase);
            return base.GetReflectionType(objectType, instance);
        }

        public override Object CreateInstance(IServiceProvider provider, Type objectType,
                                              Type[] argTypes, Object[] args) {
            if (objectType == typeof(TAbstract))
                objectType = typeof(TBase);
            return base.CreateInstance(provider, objectType, argTypes, args);
        }
    }
}
