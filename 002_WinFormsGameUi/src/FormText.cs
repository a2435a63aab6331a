using System;
using System.Drawing;
using System.Windows.Forms;

namespace WinFormsGameUi
{
    /// <summary>
    /// Shows lines of text from the game, read-only, e.g. an object's info or the vertex usage.
    /// </summary>
    public class FormText : Form
    {
        private TextBox textBox;
        private Button closeButton;

        public FormText(string[] lines)
        {
            textBox = new TextBox();
            closeButton = new Button();
            // Sized first, so the anchors keep the layout below.
            ClientSize = new Size(700, 470);

            textBox.Multiline = true;
            textBox.ReadOnly = true;
            textBox.WordWrap = false;
            textBox.ScrollBars = ScrollBars.Both;
            textBox.Font = new Font(FontFamily.GenericMonospace, 9F);
            textBox.Location = new Point(8, 8);
            textBox.Size = new Size(684, 420);
            textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textBox.Lines = lines ?? new string[0];

            closeButton.Text = "Close";
            closeButton.Location = new Point(612, 436);
            closeButton.Size = new Size(80, 26);
            closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            closeButton.DialogResult = DialogResult.OK;

            Controls.Add(textBox);
            Controls.Add(closeButton);
            AcceptButton = closeButton;
            CancelButton = closeButton;
            // Focus starts on the button, so the text is not shown all selected.
            ActiveControl = closeButton;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Info";
        }
    }
}
