using System;

namespace WindowsGame1.MyUI
{
    /// <summary>
    /// Asks the platform UI to show a form outside the game tick; Closed runs once the user has closed it.
    /// </summary>
    public class ShowDialogRequest
    {
        public IMyForm Form { get; set; }

        public Action<IMyForm> Closed { get; set; }
    }
}
