// Stand-in for XNA/MonoGame's API (Microsoft.Xna.Framework.Graphics effects): there are no compiled
// shaders here, so an effect's parameters and techniques are made on first lookup by name and
// hold the values set on them; passes draw nothing.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect : GraphicsResource
    {
        private EffectTechnique currentTechnique;

        internal Effect()
        {
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
        }

        public EffectParameterCollection Parameters { get; }
        public EffectTechniqueCollection Techniques { get; }

        /// <summary>
        /// Until one is set this is the first technique, as in XNA.
        /// </summary>
        public EffectTechnique CurrentTechnique
        {
            get { return currentTechnique ?? Techniques.FirstOrDefault() ?? Techniques[""]; }
            set { currentTechnique = value; }
        }
    }

    public class EffectParameter
    {
        internal EffectParameter(string name)
        {
            Name = name;
        }

        public string Name { get; }

        internal object Value { get; private set; }

        /// <summary>
        /// Each overload is accepted for any parameter and only replaces the held value, while XNA
        /// throws InvalidCastException when the value doesn't match the parameter's type.
        /// </summary>
        public void SetValue(float value) { Value = value; }
        public void SetValue(Vector2 value) { Value = value; }
        public void SetValue(Vector3 value) { Value = value; }
        public void SetValue(Vector4 value) { Value = value; }
        public void SetValue(Matrix value) { Value = value; }
        public void SetValue(Texture value) { Value = value; }
    }

    public sealed class EffectParameterCollection : IEnumerable<EffectParameter>
    {
        private readonly List<EffectParameter> parameters = new List<EffectParameter>();

        /// <summary>
        /// Looking up a name the effect doesn't have yet adds it.
        /// </summary>
        public EffectParameter this[string name]
        {
            get
            {
                // XNA gives null for a parameter name the effect doesn't have, so a lookup here
                // never fails.
                EffectParameter p = parameters.FirstOrDefault(x => x.Name == name);
                if (p == null)
                {
                    p = new EffectParameter(name);
                    parameters.Add(p);
                }
                return p;
            }
        }

        public IEnumerator<EffectParameter> GetEnumerator()
        {
            return parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class EffectTechnique
    {
        internal EffectTechnique(string name)
        {
            Name = name;
            Passes = new EffectPassCollection(new EffectPass(name + "Pass0"));
        }

        public string Name { get; }
        public EffectPassCollection Passes { get; }
    }

    public sealed class EffectTechniqueCollection : IEnumerable<EffectTechnique>
    {
        private readonly List<EffectTechnique> techniques = new List<EffectTechnique>();

        /// <summary>
        /// Looking up a name the effect doesn't have yet adds it, with one pass.
        /// </summary>
        public EffectTechnique this[string name]
        {
            get
            {
                // XNA gives null for a technique name the effect doesn't have.
                EffectTechnique t = techniques.FirstOrDefault(x => x.Name == name);
                if (t == null)
                {
                    t = new EffectTechnique(name);
                    techniques.Add(t);
                }
                return t;
            }
        }

        public IEnumerator<EffectTechnique> GetEnumerator()
        {
            return techniques.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class EffectPass
    {
        internal EffectPass(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Does nothing here, while XNA's Apply sets the pass's shaders and states on the device
        /// before drawing.
        /// </summary>
        public void Apply()
        {
        }
    }

    public sealed class EffectPassCollection : IEnumerable<EffectPass>
    {
        private readonly List<EffectPass> passes;

        internal EffectPassCollection(params EffectPass[] passes)
        {
            this.passes = new List<EffectPass>(passes);
        }

        public IEnumerator<EffectPass> GetEnumerator()
        {
            return passes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
