/*
 * Collects vertices in a fixed array of 0x3fff entries and draws them as a triangle list. Callers
 * Add vertices, call Run each frame to draw them, and call Clear to start over. In Primitives
 * mode, Run first copies the array into the GPU buffer, but only after an Add has happened. The
 * other two modes hand the array straight to the device. DisposeInnerBuffer releases only the GPU
 * buffer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace WindowsGame1
{
    /// <summary>
    /// Wraps VertexBuffer for easy use
    /// </summary>
    public class EdVertexBuffer 
    {
        private VertexBuffer buffer;
        private int count;
        /// <summary>
        /// Capacity of both the array and the GPU buffer. Run draws count / 3 triangles, so 7
        /// vertices give 2 triangles and the last vertex is not drawn.
        /// </summary>
        private const int maxVertices = 0x3fff;
        private GraphicsDevice graphicsDevice;
        private VertexPositionNormalColor[] vertexArray;
        /// <summary>
        /// Set by Add. Run clears it after uploading, so the copy to the GPU happens once per batch
        /// of changes.
        /// </summary>
        private bool dirty;
        DrawMode mode;


        public enum DrawMode 
        { 
            Primitives,
            UserPrimitives,
            Instancing
        }


        public EdVertexBuffer(GraphicsDevice graphicsDevice, DrawMode mode, Editable key = null)
        {
            buffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNormalColor), maxVertices, BufferUsage.None);
            this.graphicsDevice = graphicsDevice;
            this.vertexArray = new VertexPositionNormalColor[maxVertices];
            this.count = 0;
            this.dirty = false;
            this.mode = mode;
            Key = key;
        }

        public Editable Key { get; set; }

        /// <summary>
        /// Add does not check bounds, so callers test this before adding.
        /// </summary>
        public bool IsFull { get { return count == maxVertices; } }
        public int UsedVertices { get { return count; } }

        internal void Run()
        {
            // Only Primitives mode draws from the GPU buffer, so only that mode needs the upload.
            if (dirty && mode == DrawMode.Primitives)
            {
                buffer.SetData(vertexArray, 0, count);
                dirty = false;
            }
            graphicsDevice.SetVertexBuffer(buffer);

            if (UsedVertices == 0)
                return;

            if (mode == DrawMode.Primitives)
                graphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, UsedVertices / 3);
            else if (mode == DrawMode.UserPrimitives)
                graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, vertexArray, 0, UsedVertices / 3);
            else if (mode == DrawMode.Instancing)
                graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, vertexArray, 0, UsedVertices / 3);
        }

        /// <summary>
        /// Keeps the array contents and the dirty flag. The next Add overwrites the array from
        /// index 0.
        /// </summary>
        internal void Clear()
        {
            this.count = 0;
        }

        internal void Add(VertexPositionNormalColor v)
        {
            vertexArray[count] = v;
            count++;
            dirty = true;
        }

        internal void DisposeInnerBuffer()
        {
            this.buffer.Dispose();
        }
    }
}
