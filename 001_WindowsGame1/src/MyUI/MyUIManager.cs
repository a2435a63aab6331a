using System;

namespace WindowsGame1.MyUI
{
    /// <summary>
    /// The library's way to the platform UI: it gathers tree changes until the game hands them
    /// on, passes dialog requests on, and the platform subclass makes the tree nodes, context
    /// items and forms.
    /// </summary>
    public abstract class MyUIManager
    {
        public static MyUIManager Instance { get; set; }

        private TreeEventArgs pending = new TreeEventArgs();

        /// <summary>
        /// Receives the gathered tree changes from ProcessTreeUpdates.
        /// </summary>
        public Action<TreeEventArgs> TreeUpdated { get; set; }

        /// <summary>
        /// Invoked by the library to have a form shown; the platform UI adds its handler.
        /// </summary>
        public Action<ShowDialogRequest> ShowDialog { get; set; }

        /// <summary>
        /// Starts a fresh set of changes; anything not yet handed on is dropped.
        /// </summary>
        public void TreeReInit(bool clearAll, bool expandRootNodes)
        {
            pending = new TreeEventArgs { ClearAll = clearAll, ExpandRootNodes = expandRootNodes };
        }

        public void TreeAdd(IShowInTree item)
        {
            pending.ToAdd.Add(item);
        }

        /// <summary>
        /// An item added and removed before the tree was updated is simply not added.
        /// </summary>
        public void TreeRemove(IShowInTree item)
        {
            if (!pending.ToAdd.Remove(item))
                pending.ToRemove.Add(item);
        }

        public void TreeSelect(IShowInTree item)
        {
            pending.ToSelect.Add(item);
        }

        public bool TreeHasChanges
        {
            get { return pending.ClearAll || pending.ToAdd.Count > 0 || pending.ToRemove.Count > 0 || pending.ToSelect.Count > 0; }
        }

        public void ProcessTreeUpdates()
        {
            TreeUpdated?.Invoke(pending);
        }

        public abstract ITreeNode NewTreeNode();
        public abstract ITreeNode NewTreeNode(string text);
        public abstract IContextItem NewContextItem();
        public abstract IContextItem NewContextItem(string text);

        public abstract IFormClothoid NewFormClothoid();
        public abstract IFormTrackBar NewFormTrackBar();
        public abstract IFormRoad NewFormRoad();
        public abstract IFormPortal NewFormPortal();
        public abstract IFormCrossing NewFormCrossing();
        public abstract IFormIntersection NewFormIntersection();
    }
}
