/*
 * Runs a single instance only: a second launch calls ShowFirstInstance and exits; otherwise
 * InspectorForm runs with the command-line arguments, and SingleInstance.Stop follows once
 * Application.Run returns.
 */
using System;
using System.Windows.Forms;
using BrileDor.UI.Windows;
using BrileDor.UI;

namespace BrileDor {
    // Main Interface
    static class Program {
        [STAThread]
        static void Main(string[] args) {
            if (!SingleInstance.Start()) {
                SingleInstance.ShowFirstInstance();
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new InspectorForm(args));
            SingleInstance.Stop();
        }
    }
}
