namespace BrileDor.UI.DetailTabs
{
    /// <summary>
    /// Sorting state of the server list; PauseSort holds sorting while a row is being edited.
    /// </summary>
    public class ListViewColumnSorter
    {
        public bool PauseSort { get; set; }
    }
}
