namespace KIWIMonitor.StationElements
{
    /// <summary>
    /// Item of the archive signal list (ArchListModel.Items).
    /// </summary>
    public class AOSItems
    {
    }
}
