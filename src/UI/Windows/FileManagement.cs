/*
 * Wraps the Interface open and save calls and the StationList merge so that failures turn into
 * message boxes and log entries instead of exceptions reaching the caller. MergeStations asks for
 * confirmation first, naming every source station, and reports how many duplicate servers the
 * merge removed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BrileDor.Inspector;

namespace BrileDor.UI.Windows
{
    static class FileManagement
    {
        public static void OpenFile(IStation stationInst, string filePath = null, bool merge = false)
        {
            try
            {
                Interface.OpenFile(filePath, stationInst, merge);
            }
            catch (Exception ex)
            {
                // When no path is given, the failure is only logged and no message box appears.
                if (!string.IsNullOrEmpty(filePath))
                {
                    MessageBox.Show($"Failed opening file. {ex.Message}", "Error Opening File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                Inspector.Log.Logger.Write(ex);                
            }
        }

        public static void SaveFile(string filePath = null, IStation stationInst = null)
        {
            try
            {
                Interface.SaveFile(filePath, stationInst);
            }
            catch (Exception ex)
            {
                // Save failures are logged at ERROR level and then shown with the inner
                // exception's text.
                Inspector.Log.Logger.Write(ex, Inspector.Log.Logger.ERROR);
                MessageBox.Show($"{ex.Message}{Environment.NewLine}{ex.InnerException}{Environment.NewLine}Save File Error");
            }
        }

        public static void MergeStations(List<IStation> stationListSrc, IStation stationDest)
        {
            // Null or empty sources, or a null destination, return before any dialog; for example,
            // a station dropped onto itself leaves an empty list and nothing is shown.
            if(stationListSrc == null || stationListSrc.Count < 1 || stationDest == null)
            {
                return;
            }
            var stationName = new System.Text.StringBuilder();
            foreach (IStation stationSrc in stationListSrc)
            {
                // Names are joined with " and ", giving for example "A and B and C".
                if (stationName.Length > 0) stationName.Append(" and ");
                stationName.Append(stationSrc.Name);
            }
            DialogResult diag = MessageBox.Show($"Are you sure you wish to merge {stationName} with {stationDest.Name}?", "Station Merge",MessageBoxButtons.YesNo,MessageBoxIcon.Question);
            if (diag == DialogResult.Yes)
            {
                try
                { 
                    var removed = StationList.MergeStations(stationListSrc, stationDest);
                    // The returned count is only reported when at least one duplicate was removed.
                    if (removed > 0)
                    {
                        MessageBox.Show($"{removed} duplicate servers were removed.", "Duplicate Servers Removed", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    
                }
                catch (Exception err)
                {
                    Inspector.Log.Logger.Write(err);
                    MessageBox.Show($"Station Merge failed: {err.Message}", "Station Merge Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
