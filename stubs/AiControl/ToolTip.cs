// Stand-in for Ai.Control's ToolTip (not served here), which gives tool strip items a tooltip with a
// title and a text. It hands on to WinForms' own tooltip, shown under the item while the mouse is
// over it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Ai.Control
{
    public class ToolTip : Component
    {
        private readonly System.Windows.Forms.ToolTip tip = new System.Windows.Forms.ToolTip();
        private readonly Dictionary<ToolStripItem, string> titles = new Dictionary<ToolStripItem, string>();
        private readonly Dictionary<ToolStripItem, string> texts = new Dictionary<ToolStripItem, string>();
        private ToolStrip shownOn;

        /// <summary>
        /// Whether the tip closes by itself after a while; when false it stays until the mouse
        /// leaves the item.
        /// </summary>
        public bool EnableAutoClose { get; set; } = true;

        /// <summary>
        /// 0 shows and hides the tip without animation.
        /// </summary>
        public int AnimationSpeed { get; set; }

        public void SetToolTipTitle(ToolStripItem item, string title)
        {
            hook(item);
            titles[item] = title;
        }

        public void SetToolTip(ToolStripItem item, string text)
        {
            hook(item);
            texts[item] = text;
        }

        private void hook(ToolStripItem item)
        {
            if (!titles.ContainsKey(item) && !texts.ContainsKey(item))
            {
                item.MouseEnter += item_MouseEnter;
                item.MouseLeave += item_MouseLeave;
            }
        }

        private void item_MouseEnter(object sender, EventArgs e)
        {
            var item = (ToolStripItem)sender;
            ToolStrip owner = item.Owner;
            if (owner == null)
            {
                return;
            }

            titles.TryGetValue(item, out string title);
            texts.TryGetValue(item, out string text);
            // With no text (Undo, Redo) the title is shown as the text.
            if (string.IsNullOrEmpty(text))
            {
                text = title;
                title = null;
            }
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Mono's ToolTip does not draw ToolTipTitle, so the title leads the text.
            if (!string.IsNullOrEmpty(title))
            {
                text = title + Environment.NewLine + Environment.NewLine + text;
            }

            tip.UseAnimation = AnimationSpeed > 0;
            tip.UseFading = AnimationSpeed > 0;
            shownOn = owner;
            tip.Show(text, owner, item.Bounds.Left, item.Bounds.Bottom + 2, EnableAutoClose ? 5000 : int.MaxValue);
        }

        private void item_MouseLeave(object sender, EventArgs e)
        {
            if (shownOn != null)
            {
                tip.Hide(shownOn);
                shownOn = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                tip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
