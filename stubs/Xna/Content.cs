// Stand-in for XNA/MonoGame's API (Microsoft.Xna.Framework.Content): there are no compiled assets here,
// so Load<Effect> gives a stand-in effect (see Effect.cs) and never touches the disk.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        private readonly Dictionary<string, object> loadedAssets = new Dictionary<string, object>();

        /// <summary>
        /// Nothing is looked up in the services.
        /// </summary>
        public ContentManager(IServiceProvider serviceProvider)
        {
        }

        public string RootDirectory { get; set; } = "";

        /// <summary>
        /// The same asset name gives the same object each time, as in XNA.
        /// </summary>
        public virtual T Load<T>(string assetName)
        {
            object asset;
            if (!loadedAssets.TryGetValue(assetName, out asset))
            {
                if (typeof(T) != typeof(Effect))
                    throw new NotSupportedException("The XNA stand-in can load only effects, not " + typeof(T).Name + " (" + assetName + ").");
                asset = new Effect();
                loadedAssets.Add(assetName, asset);
            }
            return (T)asset;
        }
    }
}
