/*
 * Collects generated vertices into EdVertexBuffer objects tagged with an Editable key, so the
 * vertices of one item can later be dropped or rebuilt without touching the rest; a null key holds
 * vertices not tied to any item. The expected sequence starts with StartVertexGen(item), which
 * discards that item's old buffers and makes a fresh keyed buffer active. Add calls follow, and
 * then EndVertexGen makes a null-keyed buffer active again. Add spills into extra buffers with the
 * same key when the active one fills, Run passes every buffer to its own Run, and only Add takes
 * vertexArrayLock.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1
{
    public class VertexManager : IRunVertexes
    {
        /// <summary>
        /// Every buffer owned by this manager. One key may own several buffers once its vertices
        /// exceed a single buffer's capacity.
        /// </summary>
        List<EdVertexBuffer> buffers;
        object vertexArrayLock = new object();
        GraphicsDevice graphicsDevice;
        EdVertexBuffer.DrawMode mode;
        string name;
        /// <summary>
        /// The buffer that Add writes into. Right after the constructor, StartVertexGen or
        /// EndVertexGen, it is one of the buffers in the list.
        /// </summary>
        EdVertexBuffer active;

        /// <summary>
        /// Takes the place of a null Key in GetVertexUsageInfo, because a Dictionary rejects null
        /// keys.
        /// </summary>
        Editable _nullKey = new RoadSeg();

        public VertexManager(GraphicsDevice graphicsDevice, string name, EdVertexBuffer.DrawMode mode)
        {
            this.graphicsDevice = graphicsDevice;
            this.mode = mode;
            this.name = name;
            // The first buffer has a null key and sits at buffers[0], which Clear falls back to.
            this.active = new EdVertexBuffer(graphicsDevice, this.mode, null);
            this.buffers = new List<EdVertexBuffer>();
            this.buffers.Add(this.active);
        }


        #region IRunVertexes Members

        public void Add(IEnumerable<VertexPositionNormalColor> vList)
        {
            lock (vertexArrayLock)
            {
                foreach (VertexPositionNormalColor vpnc in vList)
                {
                    // Example: with key K and the active buffer full, another K buffer that is not
                    // full is reused if one exists; otherwise a new K buffer is appended. Vertices
                    // never move to a buffer with a different key.
                    if (this.active.IsFull)
                    {
                        EdVertexBuffer secondary = buffers.Where(b => b.Key == this.active.Key && !b.IsFull).FirstOrDefault();
                        if (secondary != null)
                        {
                            this.active = secondary;
                        }
                        else
                        {
                            this.active = new EdVertexBuffer(graphicsDevice, this.mode, this.active.Key);
                            this.buffers.Add(this.active);
                        }
                    }
                    this.active.Add(vpnc);
                }
            }
        }

        public void Run()
        {
            foreach (EdVertexBuffer service in this.buffers)
            {
                service.Run();
            }
        }

        public int TotalUsedVertices
        {
            get {
                int total = 0;
                foreach (EdVertexBuffer b in this.buffers)
                {
                    total += b.UsedVertices;
                }
                return total;
            }
        }

        internal void Remove(Editable key)
        {
            // Matches are gathered first and removed after the loop, because removing from a List
            // while a foreach runs over it throws InvalidOperationException.
            List<EdVertexBuffer> lost = new List<EdVertexBuffer>();
            foreach (EdVertexBuffer b in this.buffers)
            {
                if (b.Key == key)
                {
                    b.DisposeInnerBuffer();
                    lost.Add(b);
                }
            }
            foreach (EdVertexBuffer b in lost)
            {
                this.buffers.Remove(b);
            }
        }

        internal void Clear()
        {
            //clear all vertexbuffers
            foreach (EdVertexBuffer b in this.buffers)
            {
                // Buffers stay in the list after Clear, so their keys and their count are
                // unchanged.
                b.Clear();
            }
            this.active = this.buffers[0];
            //set active to the first.
        }

        internal void DisposeBuffers()
        {
            foreach (EdVertexBuffer b in this.buffers)
            {
                b.DisposeInnerBuffer();
            }
            this.buffers.Clear();
        }

        internal void StartVertexGen(Editable editable)
        {
            // Removing first makes regeneration replace an item's vertices instead of adding to
            // the old ones.
            Remove(editable);
            EdVertexBuffer newBuf = new EdVertexBuffer(this.graphicsDevice, this.mode, editable);
            buffers.Add(newBuf);
            this.active = newBuf;
        }

        internal void EndVertexGen(Editable editable)
        {
            // Reuses the first null-keyed buffer, or creates and registers a new one if none is
            // left.
            EdVertexBuffer cleanBuff = buffers.Where(b => b.Key == null).FirstOrDefault();
            if (cleanBuff == null)
            {
                cleanBuff = new EdVertexBuffer(this.graphicsDevice, this.mode, null);
                buffers.Add(cleanBuff);
            }
            this.active = cleanBuff;
        }

        internal string[] GetVertexUsageInfo()
        {
            // The ordering is by type name and then by ID, and _nullKey is a RoadSeg. With ID
            // int.MaxValue, the null-key entry therefore sorts after every real RoadSeg whose ID
            // is lower.
            _nullKey.ID = int.MaxValue;
            List<string> res = new List<string>();
            Dictionary<Editable, int> d = new Dictionary<Editable, int>();
            foreach (EdVertexBuffer vbuf in this.buffers)
            {
                // Sums UsedVertices per key. An item spread over three buffers with 100 used
                // vertices each yields one line showing 300.
                Editable key = vbuf.Key ?? _nullKey;
                if (d.ContainsKey(key))
                {
                    d[key] += vbuf.UsedVertices;
                }
                else
                {
                    d.Add(key, vbuf.UsedVertices);
                }
            }
            foreach (KeyValuePair<Editable, int> p in d.OrderBy(p => p.Key.GetType().Name).ThenBy(p=>p.Key.ID)) 
            {
                string str = string.Format("{0}\t{1}", p.Key, p.Value);
                res.Add(str);
            }
            return res.ToArray();
            
        }

        #endregion
    }



    public struct VertexPositionNormalColor : IVertexType
    {
        public Color Color;
        public Vector3 Normal;
        public Vector3 Position;

        /// <summary>
        /// Returns the shared static declaration, so every vertex of this type reports the same
        /// layout.
        /// </summary>
        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }

        public VertexPositionNormalColor(Vector3 position, Vector3 normal, Color color)
        {
            this.Position = position;
            this.Normal = normal;
            this.Color = color;
        }

        /// <summary>
        /// Offsets follow the field order: Color at byte 0 (4 bytes), Normal at byte 4 (12 bytes)
        /// and Position at 4 + 12 = 16, giving a 28-byte vertex.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(new VertexElement[]
	                                                                                           {
	                                                                                               new VertexElement(0,
	                                                                                                                 VertexElementFormat.Color,
	                                                                                                                 VertexElementUsage.Color,
	                                                                                                                 0),
	                                                                                               new VertexElement(
	                                                                                                   sizeof (byte)*4,
	                                                                                                   VertexElementFormat.Vector3,
	                                                                                                   VertexElementUsage.Normal,
	                                                                                                   0),
	                                                                                               new VertexElement(
	                                                                                                   sizeof (byte)*4 +
	                                                                                                   sizeof (float)*3,
	                                                                                                   VertexElementFormat
	                                                                                                       .Vector3,
	                                                                                                   VertexElementUsage
	                                                                                                       .Position, 0)
	                                                                                           });
    }
}
