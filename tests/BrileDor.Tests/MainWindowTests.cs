using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrileDor.Inspector;
using BrileDor.UI;
using BrileDor.UI.CustomControls;
using BrileDor.UI.DetailTabs;
using BrileDor.UI.Windows;
using Xunit;

namespace BrileDor.Tests
{
    public class MainWindowTests : IDisposable
    {
        private readonly InspectorForm form;

        public MainWindowTests()
        {
            TestEnvironment.Init();
            StationList.Set(new[] { new Station("First FM"), new Station("Second FM") }.ToList());
            Interface.SaveFile();
            StationList.Set(new System.Collections.Generic.List<Station>());
            form = new InspectorForm(new string[0]);
            form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            form.Close();
            StationList.Set(new System.Collections.Generic.List<Station>());
        }

        private T Find<T>(string name = null) where T : Control =>
            All(form).OfType<T>().First(c => name == null || c.Name == name);

        private static System.Collections.Generic.IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        private ListView StationListView => All(form).OfType<ListView>().First(l => l.Columns.Count > 0 && l.Columns[0].Text == "Station");

        private void Click(string menu, string item)
        {
            var strip = form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().First(m => m.Text.Replace("&", "") == menu);
            strip.DropDownItems.Cast<ToolStripItem>().First(i => i.Text.Replace("&", "") == item).PerformClick();
            Application.DoEvents();
        }

        [Fact]
        public void SessionStationsAreListed()
        {
            var names = StationListView.Items.Cast<ListViewItem>().Select(i => i.Text);
            Assert.Equal(new[] { "First FM", "Second FM" }, names);
        }

        [Fact]
        public void NewStationCommandAddsAndSavesIt()
        {
            Click("Station", "New Station");
            Assert.Contains(StationListView.Items.Cast<ListViewItem>(), i => i.Text == "New Station");
            form.Close();
            Assert.Contains("New Station", File.ReadAllText(Interface.DefaultFilePath));
        }

        [Fact]
        public void NewServerCommandAddsServerToSelectedStation()
        {
            Click("Server", "New Server");
            Assert.Equal(1, StationList.GetStationListCopy().First(s => s.Name == "First FM").ServerCount);
        }

        [Fact]
        public void ClearedSelectionShowsTheOverallHistory()
        {
            StationListView.SelectedItems.Clear();
            Application.DoEvents();
            var chart = GraphTests.Field<System.Windows.Forms.DataVisualization.Charting.Chart>(Find<ServerGraph>(), "chart1");
            Assert.True(chart.Titles["Listeners"].Visible);
        }

        [Fact]
        public void DetachedTabOpensControlFormOwnedByMainWindow()
        {
            var tabs = Find<MegaTabControl>();
            var page = (MegaTabPage)tabs.TabPages[1];
            var detached = tabs.DetachTab(page);
            Assert.Same(form, detached.Owner);
            Assert.Same(page, detached.SelectedTab);
            Assert.DoesNotContain(page, tabs.TabPages.Cast<TabPage>());
        }

        [Fact]
        public void ClosedWindowsViewsHearNoMoreUpdates()
        {
            var views = All(form).Where(c => c is SummaryView || c is ServerGraph || c is TrackGraph).ToList();
            form.Close();
            var handlers = new Delegate[] { SequenceThread.OnStatusComplete, SequenceThread.OnUpdateServer }.Where(d => d != null).SelectMany(d => d.GetInvocationList());
            Assert.DoesNotContain(handlers, h => views.Contains(h.Target as Control));
        }

        [Fact]
        public void DetachedWindowsDockBackThroughTheTabStrip()
        {
            var tabs = Find<MegaTabControl>();
            tabs.Dock = DockStyle.None;
            tabs.Bounds = new Rectangle(40, 30, 700, 400);
            foreach (MegaTabPage page in new[] { tabs.TabPages[1], tabs.TabPages[2] })
            {
                var window = tabs.DetachTab(page);
                tabs.ControlFormMoveBeginRequest(window, new Point(5, 5));
                tabs.ControlFormMoveRequest(window, null, tabs.PointToScreen(new Point(20, 5)));
                Assert.Equal(tabs.Size, window.Size); // the dock preview covers the tabs
                tabs.ControlFormMoveStopRequest(window);
                Assert.Contains(page, tabs.TabPages.Cast<TabPage>());
            }
        }

        [Fact]
        public void CloseButtonClosesTheStripsOwnTabWhileAWindowIsSelected()
        {
            var tabs = Find<MegaTabControl>();
            var local = (MegaTabPage)tabs.SelectedTab;
            var page = (MegaTabPage)tabs.TabPages[1];
            tabs.Closeable = local.IsCloseable = page.IsCloseable = true;
            tabs.SelectedWindow = tabs.DetachTab(page);
            StationListView.Focus();
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            var x = (Rectangle)typeof(MegaTabControl).GetMethod("GetCloseButtonRect", flags).Invoke(tabs, new object[] { tabs.SelectedIndex });
            Cursor.Position = tabs.PointToScreen(new Point(x.X + x.Width / 2, x.Y + x.Height / 2));
            typeof(MegaTabControl).GetMethod("WndProc", flags).Invoke(tabs, new object[] { Message.Create(tabs.Handle, 0x201, IntPtr.Zero, IntPtr.Zero) });
            Assert.True(local.IsDisposed);
            Assert.False(page.IsDisposed);
        }

        [Fact]
        public void SecondStartBringsTheFirstWindowBack()
        {
            form.WindowState = FormWindowState.Minimized;
            Application.DoEvents();
            Assert.True(SingleInstance.Start());
            try
            {
                Assert.False(SingleInstance.Start());
                SingleInstance.ShowFirstInstance();
                Assert.True(TestEnvironment.WaitFor(() => form.WindowState == FormWindowState.Normal));
            }
            finally
            {
                SingleInstance.Stop();
            }
        }
    }
}
