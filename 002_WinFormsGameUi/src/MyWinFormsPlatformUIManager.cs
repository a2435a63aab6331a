using System.Windows.Forms;
using WindowsGame1.MyUI;
using WinFormsGameUi.Panels;

namespace WinFormsGameUi
{
    /// <summary>
    /// The library's UI manager for WinForms: tree nodes are TreeNodes, context items are
    /// ToolStripMenuItems, and the forms are the dialogs under Panels.
    /// </summary>
    public class MyWinFormsPlatformUIManager : MyUIManager
    {
        private FormIntersection formIntersection;

        public override ITreeNode NewTreeNode()
        {
            return new MyWinFormsTreeNode();
        }

        public override ITreeNode NewTreeNode(string text)
        {
            return new MyWinFormsTreeNode(text);
        }

        public override IContextItem NewContextItem()
        {
            return new MyWinFormsContextItem();
        }

        public override IContextItem NewContextItem(string text)
        {
            return new MyWinFormsContextItem(text);
        }

        public override IFormClothoid NewFormClothoid()
        {
            return new FormClothoid();
        }

        public override IFormTrackBar NewFormTrackBar()
        {
            return new FormTrackBar();
        }

        public override IFormRoad NewFormRoad()
        {
            return new FormRoad();
        }

        public override IFormPortal NewFormPortal()
        {
            return new FormPortal();
        }

        /// <summary>
        /// A new form for each crossing.
        /// </summary>
        public override IFormCrossing NewFormCrossing()
        {
            return new FormCrossing();
        }

        /// <summary>
        /// One form for the whole game, which hides instead of closing so it keeps its location.
        /// </summary>
        public override IFormIntersection NewFormIntersection()
        {
            if (formIntersection == null || formIntersection.IsDisposed)
            {
                formIntersection = new FormIntersection();
            }

            return formIntersection;
        }

        /// <summary>
        /// A tree node that the library fills through ITreeNode; Text, Tag and BackColor are the
        /// TreeNode's own.
        /// </summary>
        public class MyWinFormsTreeNode : TreeNode, ITreeNode
        {
            public MyWinFormsTreeNode()
            {
            }

            public MyWinFormsTreeNode(string text) : base(text)
            {
            }

            ITreeNodeCollection ITreeNode.Nodes => new TreeNodeCollectionAdapter(Nodes);

            private class TreeNodeCollectionAdapter : ITreeNodeCollection
            {
                private readonly TreeNodeCollection nodes;

                public TreeNodeCollectionAdapter(TreeNodeCollection nodes)
                {
                    this.nodes = nodes;
                }

                public void Add(ITreeNode child)
                {
                    nodes.Add((TreeNode)child);
                }

                public void Clear()
                {
                    nodes.Clear();
                }

                public int Count => nodes.Count;
            }
        }

        /// <summary>
        /// A context menu entry; Text and Click are the ToolStripMenuItem's own.
        /// </summary>
        public class MyWinFormsContextItem : ToolStripMenuItem, IContextItem
        {
            public MyWinFormsContextItem()
            {
            }

            public MyWinFormsContextItem(string text) : base(text)
            {
            }

            public void AddDropDownItem(IContextItem item)
            {
                DropDownItems.Add((ToolStripItem)item);
            }
        }
    }
}
