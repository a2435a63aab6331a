/*
 * Draws every car in one instanced call. A single box mesh, built in the constructor, is shared by
 * all cars, and a per-car array holds position, heading and color. Callers size the array with
 * CreateInstanceBuffer, reset the count with Clear and fill slots under a lock with DrawCar.
 * BindInstanceBuffer then uploads the array to a GPU buffer and pairs it with the mesh. Run issues
 * the draw, using the bindings from the last BindInstanceBuffer and the count left by DrawCar.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1
{
    public class CarManager : IRunVertexes
    {
        private GraphicsDevice graphicsDevice;
        EdVertexBuffer.DrawMode mode;
        string name;

        private VertexBuffer instanceBuffer;
        private VertexBuffer geometryBuffer;
        private IndexBuffer indexBuffer;

        VertexDeclaration instanceVertexDeclaration;

        /// <summary>
        /// Must match instanceVertexDeclaration byte for byte: a 16-byte Vector4, a 4-byte float
        /// and a 4-byte packed Color, 24 bytes per instance.
        /// </summary>
        private struct CarInstanceInfo
        {
            public Vector4 Transform;
            public float Rotation;
            public Color Color;
        }
        private VertexBufferBinding[] bindings;
        private CarInstanceInfo[] instances;
        /// <summary>
        /// Slots filled since the last Clear. It is also the next slot DrawCar writes and the
        /// instance count Run draws.
        /// </summary>
        private int i = 0;

        private object instanceArrayLock = new object();

        public CarManager(GraphicsDevice graphicsDevice, string name, EdVertexBuffer.DrawMode mode)
        {
            this.graphicsDevice = graphicsDevice;
            this.mode = mode;
            this.name = name;
            generateCommonCar(new Vector2(1, 0), Color.Green);

            initializeInstanceBuffer();
        }
        internal void CreateInstanceBuffer(int vehiclesCount)
        {
            // Sets the capacity for one frame; DrawCar past this count throws, and unwritten slots
            // are not drawn.
            instances = new CarInstanceInfo[vehiclesCount];
        }
        internal void Clear()
        {
            // Only the count is reset. Old entries stay in the array until DrawCar overwrites
            // them.
            i = 0;
        }
        internal void BindInstanceBuffer()
        {
            if (instances == null || instances.Length == 0)
            {
                return;
            }

            // A GPU buffer's vertex count is fixed at creation, so a size change from
            // CreateInstanceBuffer forces a new buffer.
            if (instanceBuffer != null && instanceBuffer.VertexCount != instances.Length)
            {
                instanceBuffer?.Dispose();
                instanceBuffer = null;
            }

            if (instanceBuffer == null)
            {
                instanceBuffer = new VertexBuffer(graphicsDevice, instanceVertexDeclaration,
                instances.Length, BufferUsage.WriteOnly);
            }

            // The whole array is uploaded, including slots past i left over from earlier frames.
            instanceBuffer.SetData(instances);

            bindings = new VertexBufferBinding[2];
            bindings[0] = new VertexBufferBinding(geometryBuffer);
            // Frequency 1 makes the instance buffer step once per instance, while the geometry
            // buffer steps per vertex.
            bindings[1] = new VertexBufferBinding(instanceBuffer, 0, 1);
        }



        public void Run()
        {
            if (instances == null || instances.Length == 0)
            {
                return;
            }
            // Needs BindInstanceBuffer to have run, because bindings stays null until then.
            graphicsDevice.Indices = indexBuffer;

            graphicsDevice.SetVertexBuffers(bindings);
            // Only the first i entries, the ones filled this frame, are drawn.
            graphicsDevice.DrawInstancedPrimitives(
                PrimitiveType.TriangleList, 0, 0, geometryBuffer.VertexCount,
                0, geometryBuffer.VertexCount / 3, i);
        }

        private void initializeInstanceBuffer()
        {
            // Offsets 0, 16 and 20 follow the struct fields. The three values reach the vertex
            // shader as Position usages 1, 2 and 3.
            var elements = new VertexElement[]
            {
                new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.Position, 1),
                new VertexElement(16, VertexElementFormat.Single, VertexElementUsage.Position, 2),
                new VertexElement(20, VertexElementFormat.Color, VertexElementUsage.Position, 3),
            };
            instanceVertexDeclaration = new VertexDeclaration(elements);
        }

        internal void DrawCar(Vector2 tan, Color color, Vector3 translation)
        {
            // The lock makes writing slot i and incrementing i a single step, so callers on
            // different threads get distinct slots.
            lock (instanceArrayLock)
            {
                instances[i].Transform = new Vector4(translation.X, translation.Y, 0, 1);
                // Heading in radians from the direction: (1,0) gives 0 and (0,1) gives π/2.
                // translation.Z is dropped and W is set to 1.
                instances[i].Rotation = (float)(Math.Atan2(tan.Y, tan.X));
                instances[i].Color = color;
                i++;
            }
        }


        /// <summary>
        /// Builds a box centered on the origin, with its length along tan and its width along the
        /// normal. With tan (1,0) the normal is (0,−1), so the car runs along x. The list forms ten
        /// triangles covering the top and four sides, with no bottom face; every vertex has a +z
        /// normal and the given color.
        /// </summary>
        private void generateCommonCar(Vector2 tan, Color color)
        {
            Vector2 normal = new Vector2(tan.Y, -tan.X);
            normal.Normalize();

            Vector2 p1 = new Vector2(-Vehicle.StaticLength / 2f, 0);
            Vector2 p2 = -p1;
            float elevation = Vehicle.Elevation_CenterOfCar + Vehicle.Height / 2f;
            float bottom = Vehicle.Elevation_CenterOfCar - Vehicle.Height / 2f;

            Vector2 a1 = p1 + normal * Vehicle.Width / 2f;
            Vector2 a2 = p2 + normal * Vehicle.Width / 2f;
            Vector2 b1 = p1 - normal * Vehicle.Width / 2f;
            Vector2 b2 = p2 - normal * Vehicle.Width / 2f;

            List<VertexPositionNormalColor> vs = new List<VertexPositionNormalColor>();
            vs.Add(new VertexPositionNormalColor(new Vector3(a1.X, a1.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(a2.X, a2.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(b1.X, b1.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(b1.X, b1.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(a2.X, a2.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(b2.X, b2.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(a1.X, a1.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(a1.X, a1.Y, bottom), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(a2.X, a2.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(a2.X, a2.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(a1.X, a1.Y, bottom), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(a2.X, a2.Y, bottom), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(b1.X, b1.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(b1.X, b1.Y, bottom), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(b2.X, b2.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(b2.X, b2.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(b1.X, b1.Y, bottom), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(b2.X, b2.Y, bottom), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(b2.X, b2.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(b2.X, b2.Y, bottom), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(a2.X, a2.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(a2.X, a2.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(b2.X, b2.Y, bottom), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(a2.X, a2.Y, bottom), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(b1.X, b1.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(b1.X, b1.Y, bottom), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(a1.X, a1.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(a1.X, a1.Y, elevation), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(b1.X, b1.Y, bottom), Vector3.UnitZ, color));
            vs.Add(new VertexPositionNormalColor(new Vector3(a1.X, a1.Y, bottom), Vector3.UnitZ, color));


            geometryBuffer = new VertexBuffer(graphicsDevice,
                VertexPositionNormalColor.VertexDeclaration, vs.Count, BufferUsage.WriteOnly);
            geometryBuffer.SetData(vs.ToArray());

            // Triangles share no vertices, so the indices are simply 0 to n−1.
            var inds = new int[vs.Count];
            for (int i = 0; i < vs.Count; i++)
            {
                inds[i] = i;
            }
            indexBuffer = new IndexBuffer(graphicsDevice, typeof(int), 36, BufferUsage.WriteOnly);
            indexBuffer.SetData(inds);
        }

        internal void DisposeBuffers()
        {
            instanceBuffer?.Dispose();
            geometryBuffer?.Dispose();
            indexBuffer?.Dispose();
        }
    }
}
