using System.Windows.Forms;

namespace WinFormsGameUi
{
    /// <summary>
    /// A tree view painted through a back buffer, so it does not flicker while the game updates
    /// it.
    /// </summary>
    public class BufferedTreeView : TreeView
    {
        public BufferedTreeView()
        {
            DoubleBuffered = true;
        }
    }
}
