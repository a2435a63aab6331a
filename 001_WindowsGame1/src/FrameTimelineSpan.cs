/*
 * A timeline span for one recorded frame that also appears as a node in the UI tree. The node is
 * created the first time GetTreeNode is called. Its background is colored by the span's duration
 * on a gradient of green at 0 ms, yellow at 45 ms and red at 90 ms.
 */
using Microsoft.Xna.Framework;
using WindowsGame1.MyUI;
using WindowsGame1.Stats;

namespace WindowsGame1
{
    public class FrameTimelineSpan : TimelineSpan, IShowInTree
    {
        static double colorCodeMax = 90;
        private WindowsGame1.MyUI.ITreeNode spanNode;
        private WindowsGame1.ColorHelper.Gradient gradient;

        public FrameTimelineSpan(string name, long startTicks, long endTicks, Color color, int frameIndex)
            : base(name, startTicks, endTicks, color, int.MinValue, -1)
        {
            ID = frameIndex;
            gradient = new ColorHelper.Gradient();
            gradient.SetGradientStop(0, Color.Green);
            gradient.SetGradientStop(colorCodeMax / 2, Color.Yellow);
            gradient.SetGradientStop(colorCodeMax, Color.Red);
        }

        public WindowsGame1.MyUI.ITreeNode GetTreeNode()
        {
            // If no UI manager exists, the node stays null and creation is tried again on the next
            // call.
            if (spanNode == null)
            {
                spanNode = MyUIManager.Instance?.NewTreeNode();
                setNodeAttributes();
            }

            return spanNode;
        }

        private void setNodeAttributes()
        {
            if (spanNode == null)
                return;

            spanNode.Text = $"{Name} ({ms} ms, {Tag.ActiveDisplayName})";
            spanNode.Tag = this;
            var c = gradient.GetColor(ms);
            spanNode.BackColor = ColorHelper.ToSystemDrawing(c);

            // Frame nodes are shown with no children.
            spanNode.Nodes.Clear();
        }

        /// <summary>
        /// Divides the tick difference by 10000, so 250000 ticks give 25 ms.
        /// </summary>
        private double ms { get { return (EndTicks - StartTicks) / 10000.0; } }
    }
}
