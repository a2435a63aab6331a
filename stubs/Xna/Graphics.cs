// Stand-in for XNA/MonoGame's API (Microsoft.Xna.Framework.Graphics): only the members this project calls.
// The device, buffers, states and render targets hold their state and draw nothing;
// Viewport.Unproject computes as XNA does.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice
    {
        private RenderTarget2D renderTarget;

        internal GraphicsDevice(PresentationParameters presentationParameters)
        {
            PresentationParameters = presentationParameters;
            SamplerStates = new SamplerStateCollection();
            RasterizerState = new RasterizerState();
            BlendState = BlendState.Opaque;
            DepthStencilState = DepthStencilState.Default;
            Viewport = new Viewport(0, 0, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
        }

        public PresentationParameters PresentationParameters { get; }

        /// <summary>
        /// The whole back buffer (or the render target while one is set), as in XNA.
        /// </summary>
        public Viewport Viewport { get; set; }

        public DepthStencilState DepthStencilState { get; set; }
        public RasterizerState RasterizerState { get; set; }
        public BlendState BlendState { get; set; }
        public SamplerStateCollection SamplerStates { get; }
        public IndexBuffer Indices { get; set; }

        internal VertexBufferBinding[] VertexBuffers { get; private set; } = new VertexBufferBinding[0];

        /// <summary>
        /// Called by GraphicsDeviceManager.ApplyChanges: a new back buffer size resets the viewport.
        /// </summary>
        internal void Reset(int backBufferWidth, int backBufferHeight, DepthFormat depthFormat)
        {
            PresentationParameters.BackBufferWidth = backBufferWidth;
            PresentationParameters.BackBufferHeight = backBufferHeight;
            PresentationParameters.DepthStencilFormat = depthFormat;
            if (renderTarget == null)
                Viewport = new Viewport(0, 0, backBufferWidth, backBufferHeight);
        }

        /// <summary>
        /// Leaves the target untouched, while XNA fills it with the color and also clears the depth
        /// buffer.
        /// </summary>
        public void Clear(Color color)
        {
        }

        /// <summary>
        /// Null goes back to the back buffer; the viewport follows the target's size.
        /// </summary>
        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
            this.renderTarget = renderTarget;
            if (renderTarget == null)
                Viewport = new Viewport(0, 0, PresentationParameters.BackBufferWidth, PresentationParameters.BackBufferHeight);
            else
                Viewport = new Viewport(0, 0, renderTarget.Width, renderTarget.Height);
        }

        public void SetVertexBuffer(VertexBuffer vertexBuffer)
        {
            VertexBuffers = vertexBuffer == null ? new VertexBufferBinding[0] : new[] { new VertexBufferBinding(vertexBuffer) };
        }

        public void SetVertexBuffers(params VertexBufferBinding[] vertexBuffers)
        {
            VertexBuffers = vertexBuffers ?? new VertexBufferBinding[0];
        }

        public void DrawPrimitives(PrimitiveType primitiveType, int vertexStart, int primitiveCount)
        {
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct, IVertexType
        {
        }

        public void DrawInstancedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount, int instanceCount)
        {
        }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public DepthFormat DepthStencilFormat { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
    }

    public struct Viewport
    {
        public Viewport(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            MinDepth = 0f;
            MaxDepth = 1f;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }

        /// <summary>
        /// Screen point (pixels, depth 0 = near plane .. 1 = far plane) back to object space.
        /// </summary>
        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix matrix = Matrix.Invert(world * view * projection);
            source.X = (source.X - X) / Width * 2f - 1f;
            source.Y = -((source.Y - Y) / Height * 2f - 1f);
            source.Z = (source.Z - MinDepth) / (MaxDepth - MinDepth);
            Vector3 vector = Vector3.Transform(source, matrix);
            float a = source.X * matrix.M14 + source.Y * matrix.M24 + source.Z * matrix.M34 + matrix.M44;
            if (Math.Abs(a - 1f) > float.Epsilon)
                vector /= a;
            return vector;
        }
    }

    public enum CullMode
    {
        None,
        CullClockwiseFace,
        CullCounterClockwiseFace,
    }

    public enum DepthFormat
    {
        None,
        Depth16,
        Depth24,
        Depth24Stencil8,
    }

    public enum SurfaceFormat
    {
        Color,
        Single,
    }

    public enum BufferUsage
    {
        None,
        WriteOnly,
    }

    public enum PrimitiveType
    {
        TriangleList,
    }

    public enum VertexElementFormat
    {
        Single,
        Vector2,
        Vector3,
        Vector4,
        Color,
    }

    public enum VertexElementUsage
    {
        Position = 0,
        Color = 1,
        Normal = 3,
    }

    public class RasterizerState
    {
        public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;
    }

    public class BlendState
    {
        public static readonly BlendState Opaque = new BlendState();
    }

    public class DepthStencilState
    {
        public static readonly DepthStencilState Default = new DepthStencilState();
    }

    public class SamplerState
    {
        public static readonly SamplerState LinearWrap = new SamplerState();
    }

    public sealed class SamplerStateCollection
    {
        /// <summary>
        /// Every slot starts null here, while XNA starts its samplers at SamplerState.LinearWrap.
        /// </summary>
        private readonly SamplerState[] states = new SamplerState[16];

        public SamplerState this[int index]
        {
            get { return states[index]; }
            set { states[index] = value; }
        }
    }

    public abstract class GraphicsResource : IDisposable
    {
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Only marks the resource disposed, while XNA also frees its device memory and raises the
        /// Disposing event.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public interface IVertexType
    {
        VertexDeclaration VertexDeclaration { get; }
    }

    public struct VertexElement
    {
        public VertexElement(int offset, VertexElementFormat elementFormat, VertexElementUsage elementUsage, int usageIndex)
        {
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }

        public int Offset { get; }
        public VertexElementFormat VertexElementFormat { get; }
        public VertexElementUsage VertexElementUsage { get; }
        public int UsageIndex { get; }
    }

    public class VertexDeclaration
    {
        private readonly VertexElement[] elements;

        public VertexDeclaration(params VertexElement[] elements)
        {
            this.elements = (VertexElement[])elements.Clone();
        }

        public VertexElement[] GetVertexElements()
        {
            return (VertexElement[])elements.Clone();
        }
    }

    public class VertexBuffer : GraphicsResource
    {
        private Array data;

        /// <summary>
        /// The declaration is read from the vertex type's IVertexType.VertexDeclaration.
        /// </summary>
        public VertexBuffer(GraphicsDevice graphicsDevice, Type vertexType, int vertexCount, BufferUsage bufferUsage)
            : this(graphicsDevice, ((IVertexType)Activator.CreateInstance(vertexType)).VertexDeclaration, vertexCount, bufferUsage)
        {
        }

        public VertexBuffer(GraphicsDevice graphicsDevice, VertexDeclaration vertexDeclaration, int vertexCount, BufferUsage bufferUsage)
        {
            VertexDeclaration = vertexDeclaration;
            VertexCount = vertexCount;
            BufferUsage = bufferUsage;
        }

        public VertexDeclaration VertexDeclaration { get; }
        public int VertexCount { get; }
        public BufferUsage BufferUsage { get; }

        public void SetData<T>(T[] data) where T : struct
        {
            SetData(data, 0, data.Length);
        }

        /// <summary>
        /// Copies elementCount vertices from data[startIndex] to the start of the buffer.
        /// </summary>
        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            // A different element type replaces the held array and drops the earlier data, while
            // XNA keeps the buffer's contents and overwrites only the range written.
            if (!(this.data is T[]))
                this.data = new T[VertexCount];
            Array.Copy(data, startIndex, this.data, 0, elementCount);
        }
    }

    public class IndexBuffer : GraphicsResource
    {
        private Array data;

        /// <summary>
        /// Only the count is kept; the device, the index type and the usage are ignored.
        /// </summary>
        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int indexCount, BufferUsage usage)
        {
            IndexCount = indexCount;
        }

        public int IndexCount { get; }

        public void SetData<T>(T[] data) where T : struct
        {
            this.data = (T[])data.Clone();
        }
    }

    public struct VertexBufferBinding
    {
        public VertexBufferBinding(VertexBuffer vertexBuffer)
            : this(vertexBuffer, 0, 0)
        {
        }

        public VertexBufferBinding(VertexBuffer vertexBuffer, int vertexOffset, int instanceFrequency)
        {
            VertexBuffer = vertexBuffer;
            VertexOffset = vertexOffset;
            InstanceFrequency = instanceFrequency;
        }

        public VertexBuffer VertexBuffer { get; }
        public int VertexOffset { get; }
        public int InstanceFrequency { get; }
    }

    public abstract class Texture : GraphicsResource
    {
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// No pixel storage is made and the device is ignored, while XNA allocates the texture on
        /// the device.
        /// </summary>
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public class RenderTarget2D : Texture2D
    {
        /// <summary>
        /// The device and mipMap are ignored, while XNA gives the target a full mip chain when
        /// mipMap is true.
        /// </summary>
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat preferredFormat, DepthFormat preferredDepthFormat)
            : base(graphicsDevice, width, height)
        {
            Format = preferredFormat;
            DepthStencilFormat = preferredDepthFormat;
        }

        public SurfaceFormat Format { get; }
        public DepthFormat DepthStencilFormat { get; }
    }
}
