using System.Windows.Forms;

namespace WinFormsGameUi
{
    /// <summary>
    /// A key combination that clicks a tool strip item, with the combination shown in the item's
    /// tooltip or menu entry.
    /// </summary>
    public class KeyboardShortcut
    {
        private readonly ToolStripItem item;
        private readonly Keys keys;
        private readonly string shortcutText;

        /// <param name="shortcutText">Text added to the tooltip, e.g. "Ctrl+E"; null for menu
        /// entries, which show the keys instead.</param>
        public KeyboardShortcut(ToolStripItem item, Keys keys, string shortcutText)
        {
            this.item = item;
            this.keys = keys;
            this.shortcutText = shortcutText;
        }

        public void Setup()
        {
            if (shortcutText != null)
            {
                item.ToolTipText = (string.IsNullOrEmpty(item.ToolTipText) ? item.Text : item.ToolTipText) + " (" + shortcutText + ")";
            }

            if (item is ToolStripMenuItem menuItem)
            {
                menuItem.ShortcutKeyDisplayString = shortcutText ?? new KeysConverter().ConvertToString(keys);
            }
        }

        /// <summary>
        /// Clicks the item if the keys match. Returns true if they matched, so the key goes no
        /// further, also when the item is disabled and nothing happens.
        /// </summary>
        public bool HandleIfMatch(Keys keyData)
        {
            if (keyData != keys)
            {
                return false;
            }

            // Mono's PerformClick raises Click also for a disabled item.
            if (!item.Enabled)
            {
                return true;
            }

            if (item is ToolStripSplitButton splitButton)
            {
                splitButton.PerformButtonClick();
            }
            else
            {
                item.PerformClick();
            }

            return true;
        }
    }
}
