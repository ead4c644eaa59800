namespace CalviRen_UI.ViewModel
{
    /// <summary>
    /// Element type of ItemMenu.SubItems.
    /// </summary>
    public class SubItem {
    }
}
