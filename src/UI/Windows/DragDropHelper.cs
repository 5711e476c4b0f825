/*
 * Handles drag and drop for the station and server list views. DragEnter and DragOver choose the
 * cursor effect from the formats on offer, and DragDrop routes the data to a station merge or
 * server move, to opening dropped files, or to a web address. StationItemDrag and ItemDrag build
 * the outgoing DataObject for dragged stations or servers, tagging it with the custom
 * "StationUniqueIdentifiers" and "StreamServers" formats that DragDrop recognises, plus formats
 * for browsers and players. Dragged stations are also written out as .pls files for file-drop
 * targets, and a separate thread deletes those files ten seconds later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BrileDor.Inspector;
using BrileDor.Inspector.Log;
using System.Drawing;

namespace BrileDor.UI.Windows
{
    static class DragDropHelper
    {
        // Simple support for drag-drop of URL or file shortcuts
        // from a browser like FireFox or Chrome onto the main
        // ListView
        public static void DragEnter(DragEventArgs e)
        {
            // Starts at None so that a drag offering none of the recognised formats shows the
            // no-drop cursor.
            e.Effect = DragDropEffects.None;

            // The loop runs over every format without stopping, so a later match overwrites an
            // earlier effect: with FileDrop listed after UniformResourceLocator, an accepted file
            // makes the effect Copy rather than Link.
            foreach (string format in e.Data.GetFormats())
            {
                // This format is only set by SetStorageData, so it marks a drag that started in
                // this program's own lists.
                if (format == "StationUniqueIdentifiers")
                {
                    e.Effect = DragDropEffects.Move;
                }
                else if (format == "UniformResourceLocator")
                {
                    EnterURL(e);
                }
                else if (format == "text/x-moz-url")
                {
                    EnterMozillaUrl(e);
                }
                else if (format == "FileDrop")
                {
                    EnterFileDrop(e);
                }
                else if (format == "System.Windows.Forms.ListView+SelectedListViewItemCollection")
                {
                    e.Effect = DragDropEffects.All;
                }
            }
        }

        private static void EnterURL(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(string)))
            {
                e.Effect = DragDropEffects.Link;
            }
        }

        private static void EnterMozillaUrl(DragEventArgs e)
        {
            /* Mozilla browsers provide a Text entry that's valid. */
            if (Storage.CheckExt((string)e.Data.GetData(DataFormats.Text)))
            {
                e.Effect = DragDropEffects.Link;
            }
        }

        private static void EnterFileDrop(DragEventArgs e)
        {
            // Copy is offered if at least one dropped path passes Storage.CheckExt; paths that
            // fail are ignored here.
            string[] dropped = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (dropped != null)
            {
                foreach (string filePath in dropped)
                {
                    if (Storage.CheckExt(filePath))
                    {
                        e.Effect = DragDropEffects.Copy;
                    }
                }
            }
        }

        public static void DragDrop(DragEventArgs e, IStation stationInst)
        {
            string[] formats = e.Data.GetFormats();

            // Internal station drags are checked before the loop, so they win whatever the order
            // of the formats.
            if (formats.Contains("StationUniqueIdentifiers"))
            {
                DropStations(e, stationInst, formats);
                return;
            }

            // Otherwise the first recognised format, in the order the data object lists them,
            // decides, and only its handler runs.
            foreach (string format in formats)
            {
                if (format == "UniformResourceLocator")
                {
                    // A UniformResourceLocator entry without string data does not return, so the
                    // loop goes on to the later formats.
                    if (e.Data.GetDataPresent(typeof(string)))
                    {
                        DropURL(e, stationInst);
                        return;
                    }
                }
                else if (format == "text/x-moz-url")
                {
                    /* Mozilla filled out URL (based on the url portion of the Mozilla entry). */
                    DropMozillaURL(e, stationInst);
                    return;
                }
                else if (format == "FileDrop")
                {
                    /* Zero or more local file paths that were dragged into the Application. */
                    DropFile(e, stationInst);
                    return;
                }
            }
        }

        private static void DropFile(DragEventArgs e, IStation stationInst)
        {
            /* Zero or more local file paths that were dragged into the Application. */
            foreach (string filePath in (string[])e.Data.GetData(DataFormats.FileDrop))
            {
                // FileManagement.OpenFile catches and reports its own errors, so one failing file
                // does not stop the rest from opening.
                FileManagement.OpenFile(stationInst, filePath);
            }
        }

        private static void DropMozillaURL(DragEventArgs e, IStation stationInst)
        {
            /* Mozilla filled out URL (based on the url portion of the Mozilla entry). */
            var URL = (string)e.Data.GetData(DataFormats.Text);
            // A valid local file is opened directly; only text that fails this check is tried as
            // an address.
            if (Storage.ValidFile(URL))
            {
                FileManagement.OpenFile(stationInst, URL);
                return;
            }
            if (Uri.TryCreate(URL, UriKind.Absolute, out Uri uriResult))
            {
                if (uriResult.Scheme == "http" || uriResult.Scheme == "https" || uriResult.Scheme == "mms")
                {
                    try
                    { 
                        using (StationBrowser sb = new StationBrowser(uriResult))
                        {
                            sb.StartPosition = FormStartPosition.CenterScreen;
                            sb.ShowDialog();
                            // Only when the dialog ends with OK is each selected link opened into
                            // the station under the drop, one at a time.
                            if (sb.DialogResult == DialogResult.OK)
                            {
                                foreach (string SB_link in sb.SelectedLinks)
                                {
                                    FileManagement.OpenFile(stationInst, SB_link);
                                }
                            }
                        }
                    } catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error Opening URL", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private static void DropURL(DragEventArgs e, IStation stationInst)
        {
            // Unlike the Mozilla path, an http, https or mms address here creates a new station
            // directly, without a dialog, and the station under the drop is not used.
            string url = (string)e.Data.GetData(DataFormats.StringFormat);
            if (Storage.ValidFile(url))
            {
                FileManagement.OpenFile(stationInst, url);
                return;
            }
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uriResult))
            {
                if (uriResult.Scheme == "http" || uriResult.Scheme == "https" || uriResult.Scheme == "mms")
                {
                    /* Standard dropped URL.  Add it as a stream, and make a station with its hostname */
                    var stationNew = new Station(url, "")
                    {
                        AutoRename = true //Enable Auto Renaming of the station
                    };
                    // The address becomes the new station's only server before the station is
                    // added to StationList.
                    stationNew.AddServer(url);
                    StationList.Add(stationNew);
                }
            }            
        }

        private static void DropStations(DragEventArgs e, IStation stationInst, string[] formats)
        {
            // The casts rely on SetStorageData having stored these as List<string>;
            // "StreamServers" is only present when servers, not whole stations, were dragged.
            List<string> stationIds = (List<string>)e.Data.GetData("StationUniqueIdentifiers");
            List<string> serverList;
            if (formats.Contains("StreamServers"))
            {
                serverList = (List<string>)e.Data.GetData("StreamServers");
            }
            else
            {
                serverList = new List<string>();
            }
            // A missing or empty id list leaves everything unchanged.
            if (stationIds != null && stationIds.Count > 0)
            {
                List<IStation> stationSrcs = RetrieveSourceStations(stationIds);
                // A station dropped onto itself is left as it is.
                stationSrcs.Remove(stationInst);
                DoStationMoves(stationInst, serverList, stationSrcs);
            }
        }

        private static List<IStation> RetrieveSourceStations(List<string> stationIds)
        {
            // Ids whose station can no longer be found are skipped, so the result can be shorter
            // than the id list, or empty.
            List<IStation> stationSrcs = new List<IStation>();
            foreach (var UID in stationIds)
            {
                IStation stationSrc = StationList.GetStationByUID(UID);
                if (stationSrc != null)
                {
                    stationSrcs.Add(stationSrc);
                }
            }
            return stationSrcs;
        }

        private static void DoStationMoves(IStation stationInst, List<string> serverList, List<IStation> stationSrcs)
        {
            // Whole-station drags, and drags from more than one source, become a merge, which asks
            // for confirmation; for example, dragging stations A and B onto C asks to merge "A and
            // B" with C.
            if (serverList.Count == 0 || stationSrcs.Count > 1)
            {
                FileManagement.MergeStations(stationSrcs, stationInst);
                return;
            }
            // A drop on no station moves nothing, as MergeStations does.
            if (stationSrcs.Count == 1 && serverList.Count > 0 && stationInst != null)
            {
                MoveServer(stationInst, serverList, stationSrcs);
            }
        }

        private static void MoveServer(IStation stationInst, List<string> serverList, List<IStation> stationSrcs)
        {
            // Only the single source station gives up servers.
            IStation first = stationSrcs.First();
            var failed = new List<string>();
            foreach (string address in serverList)
            {
                // An address already in the destination is skipped and reported; otherwise it is
                // removed from the source and added to the destination.
                if (stationInst.GetServerByAddress(address) == null)
                {
                    // Each lock covers one station, so neither station is held while the other is
                    // being locked.
                    lock (first)
                    {
                        first.Remove(first.GetServerByAddress(address));
                    }
                    lock (stationInst)
                    {
                        stationInst.AddServer(address);
                    }
                }
                else
                {
                    failed.Add(address);
                }
            }
            if (failed.Count > 0)
            {
                // One warning after the loop lists every skipped address, rather than one message
                // per address.
                MessageBox.Show(string.Format("Could not move {0} because they were already in the destination station.", Language.GrammarFactory.StringListToString(failed, 60, " servers")), "Failed to move server", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        public static DataObject StationItemDrag(ListView.SelectedListViewItemCollection SelectedItems)
        {
            StringBuilder uriList = new StringBuilder();
            List<string> guidList = new List<string>();
            string firstURL = null;
            var pLSFilenames = new List<string>();
            foreach (ListViewItem item in SelectedItems)
            {
                // Each station is locked while its count, id and server addresses are read, so the
                // values belong to one state of the station.
                IStation station = (IStation)item.Tag;
                int count;
                lock (station)
                {
                    count = station.ServerCount;
                    guidList.Add(station.UniqueID.ToString());
                    IServer lowListenerServer = station.GetLowListenerServer();
                    if (lowListenerServer != null)
                    {
                        // firstURL is overwritten for each station, so the last selected station
                        // that has such a server supplies it.
                        firstURL = lowListenerServer.Address;
                    }
                    foreach (IServer server in station.GetServerListCopy(false))
                    {
                        uriList.Append(server.Address).Append(Environment.NewLine);
                    }
                }
                // A .pls file is only written for stations with at least one server, and it is
                // written after the lock is released.
                if (count > 0)
                {
                    pLSFilenames.Add(GeneratePlaylistShortcut(station));
                }
            }

            // An empty server list means no "StreamServers" entry, so dropping these onto a
            // station takes the merge path.
            return SetStorageData(uriList, guidList, new List<string>(), firstURL, pLSFilenames);
        }

        private static void StartFileDropCleanUpThread(List<string> files)
        {
            // A new Thread is a foreground thread by default, so this cleanup can keep the process
            // running for up to ten seconds after the rest has closed.
            Thread filedropcleanup = new Thread(() => FileDropCleanUp(files));
            filedropcleanup.Start();
        }

        /// <summary>
        /// Each character that is invalid in a file name becomes '-', so a station named "Rock/Pop"
        /// is saved as "Rock-Pop.pls" in Interface.CompanyDirectory.
        /// </summary>
        private static string GeneratePlaylistShortcut(IStation stationInst)
        {
            //http://support.microsoft.com/kb/907173
            string safeFilename = stationInst.Name;
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                safeFilename = safeFilename.Replace(c, '-');
            }
            var pLSFilename = $@"{Inspector.Interface.CompanyDirectory}\{safeFilename}.pls";
            FileManagement.SaveFile(pLSFilename, stationInst);
            return pLSFilename;
        }

        private static void FileDropCleanUp(List<string> files)
        {
            // A null list ends the thread at once, without waiting.
            if (files == null) return;
            // Wait ten seconds for the drag to happen, after that delete these files.
            Thread.Sleep(10000);
            foreach (string filepath in files)
            {
                // A file still open where it was dropped can't be deleted; it is left in place
                // rather than ending the program from this thread.
                try
                {
                    File.Delete(filepath);
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Carries the id of the one station whose servers are shown along with the addresses of
        /// the dragged servers, so a drop elsewhere finds both formats and can move those servers
        /// or merge.
        /// </summary>
        public static DataObject ItemDrag(ListView.SelectedListViewItemCollection SelectedItems, ItemDragEventArgs e, IStation stationInst)
        {
            StringBuilder uriList = new StringBuilder();
            List<string> guidList = new List<string>();
            List<string> serverList = new List<string>();
            string firstURL = null;
            lock (stationInst)
            {
                guidList.Add(stationInst.UniqueID.ToString());
            }
            foreach (ListViewItem item in SelectedItems)
            {
                IServer server = (IServer)item.Tag;
                // firstURL ends up holding the address of the last server in the selection.
                firstURL = server.Address;
                uriList.Append(server).Append(Environment.NewLine);
                serverList.Add(server.Address);
            }

            return SetStorageData(uriList, guidList, serverList, firstURL, new List<string>());
        }

        /// <summary>
        /// Each format is added only when there is data for it; "StreamServers" is only ever set
        /// together with station ids.
        /// </summary>
        private static DataObject SetStorageData(StringBuilder uriList, List<string> guidList, List<string> serverList, string url, List<string> files)
        {
            var dataObject = new DataObject();
            if (guidList.Count > 0)
            {
                dataObject.SetData("StationUniqueIdentifiers", guidList); //Be able to tell it this is from RT
                if (serverList.Count > 0)
                {
                    dataObject.SetData("StreamServers", serverList); //Specific Servers (For moving between stations)
                }
            }
            if (url != null)
            {
                // The address is stored as UTF-16 bytes in a memory stream.
                dataObject.SetData("text/x-moz-url", new MemoryStream(Encoding.Unicode.GetBytes(url))); //To a Browser
            }
            if (uriList.Length > 0)
            {
                dataObject.SetData("text/uri-list", new MemoryStream(Encoding.Unicode.GetBytes(uriList.ToString()))); //For Foobar and Winamp
            }
            if (files.Count > 0)
            { 
                dataObject.SetData(DataFormats.FileDrop, files.ToArray());
                // The cleanup clock starts when the data object is built, not when the drop
                // happens, so the .pls files are deleted about ten seconds after the drag begins.
                StartFileDropCleanUpThread(files);
            }
            return dataObject;
        }

        /// <summary>
        /// Builds a data object that carries a .url shortcut file named after the station, with the
        /// address also given as a raw URL and as plain text.
        /// </summary>
        private static DataObject GenerateBrowserShortcut(string url, string name)
        {
            var dataObject = new DataObject();
            byte[] descriptor = Encoding.ASCII.GetBytes(name + ".url");               //File Descriptor 
            byte[] contents = new byte[336];                                          //File Contents
            descriptor.CopyTo(contents, 76);
            contents[0] = 0x01;
            contents[4] = 0x40;
            contents[5] = 0x80;
            contents[72] = 0x78;
            // The streams stay open: the data object hands them out when the drag is read.
            var descriptorStream = new MemoryStream(contents);
            var urlStream = new MemoryStream(Encoding.ASCII.GetBytes(url));
            // The shortcut file body is the "[InternetShortcut]" section with a single URL line.
            string formattedString = $@"[InternetShortcut]{Environment.NewLine}URL={url}{Environment.NewLine}";

            var textStream = new MemoryStream(Encoding.ASCII.GetBytes(formattedString));
            dataObject.SetData(@"FileGroupDescriptor", descriptorStream);
            dataObject.SetData("FileContents", textStream);
            dataObject.SetData("UniformResourceLocator", urlStream);
            dataObject.SetData(DataFormats.StringFormat, true, url);
            return dataObject;
        }

        public static void DragOver(DragEventArgs e, IStation stationInst)
        {
            // Only internal station drags change the effect here; for any other drag the effect
            // already in e is kept.
            if (e.Data.GetFormats().Contains("StationUniqueIdentifiers"))
            {
                e.Effect = DragDropEffects.Move;
            }
        }
    }
}
