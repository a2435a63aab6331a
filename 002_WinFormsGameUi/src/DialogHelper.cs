using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WindowsGame1.MyUI;

namespace WinFormsGameUi
{
    /// <summary>
    /// Shows the forms the game asks for. A request made during a game tick is only queued; the
    /// form is shown when the message loop is idle, outside the tick. Both run on the UI thread.
    /// </summary>
    public class DialogHelper
    {
        private readonly Queue<ShowDialogRequest> requests = new Queue<ShowDialogRequest>();
        private bool showing = false;

        public void Enqueue(ShowDialogRequest r)
        {
            if (r == null)
            {
                return;
            }

            requests.Enqueue(r);
        }

        /// <summary>
        /// Shows the queued forms one after the other, each modal, and runs each request's Closed
        /// callback when its form is closed or hidden.
        /// </summary>
        public void App_Idle(object sender, EventArgs e)
        {
            // A modal dialog's own message loop raises Idle again; its requests wait until it is
            // closed.
            if (showing)
            {
                return;
            }

            showing = true;

            try
            {
                while (requests.Count > 0)
                {
                    ShowDialogRequest r = requests.Dequeue();
                    var form = (Form)r.Form;
                    var enabledForms = Application.OpenForms.Cast<Form>().Where(f => f != form && f.Enabled).ToList();
                    form.ShowDialog();

                    // Mono leaves the other forms disabled when a modal form ends by hiding instead of closing.
                    foreach (Form f in enabledForms)
                    {
                        f.Enabled = true;
                    }

                    r.Closed?.Invoke(r.Form);
                }
            }
            finally
            {
                showing = false;
            }
        }
    }
}
