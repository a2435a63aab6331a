/*
 * Gives a split button a checked look by tinting it light blue, or back to the control colour, and
 * sets a 1x1 background bitmap when it has none.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WinFormsGameUi
{
    public static class ToolStripSplitButtonExtensions
    {
        public static void EmulateChecked(this ToolStripSplitButton btn, bool isChecked)
        {
            btn.BackgroundImage = btn.BackgroundImage ?? new Bitmap(1, 1);
            btn.BackgroundImageLayout = ImageLayout.None;
            btn.BackColor = isChecked ? Color.LightBlue : SystemColors.Control;
        }
    }
}
