/*
 * Looks up the shader parameters and techniques of one Effect by name, once, in the constructor.
 * Draw code then sets values and picks techniques through these stored handles. None of the
 * handles is reassigned after construction.
 */
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    internal class MainEffectParams
    {
        public EffectParameter TexelSizeParam { get; }
        public EffectParameter LightViewProjectionParam { get; }
        public EffectParameter TextureScaleBiasParam { get; }
        public EffectParameter DepthBiasParam { get; }
        public EffectParameter WorldParam { get; }
        public EffectParameter ViewParam { get; }
        public EffectParameter ProjectionParam { get; }
        public EffectParameter ShadowMapParam { get; }
        public EffectParameter LightDirParam { get; }
        public EffectParameter LightColorParam { get; }
        public EffectParameter MaterialAmbientParam { get; }
        public EffectParameter MaterialDiffuseParam { get; }
        public EffectParameter WorldViewProjectionParam { get; }

        public EffectTechnique Technique_LambertWithShadows3x3PCF { get; }
        public EffectTechnique Technique_Instancing { get; }

        /// <summary>
        /// Each name must match the effect's declaration exactly, including case;
        /// WorldViewProjection is capitalized, unlike the others.
        /// </summary>
        public MainEffectParams(Effect mainEffect)
        {
            TexelSizeParam = mainEffect.Parameters["texelSize"];
            LightViewProjectionParam = mainEffect.Parameters["lightViewProjection"];
            TextureScaleBiasParam = mainEffect.Parameters["textureScaleBias"];
            DepthBiasParam = mainEffect.Parameters["depthBias"];
            WorldParam = mainEffect.Parameters["world"];
            ViewParam = mainEffect.Parameters["view"];
            ProjectionParam = mainEffect.Parameters["projection"];

            // shadowMap is searched for by name first, so an effect without it leaves
            // ShadowMapParam null instead of reaching the indexer.
            var shadowMapParam = mainEffect.Parameters.FirstOrDefault((p) => p.Name == "shadowMap");
            if (shadowMapParam != null)
                ShadowMapParam = mainEffect.Parameters["shadowMap"];

            LightDirParam = mainEffect.Parameters["lightDir"];
            LightColorParam = mainEffect.Parameters["lightColor"];
            MaterialAmbientParam = mainEffect.Parameters["materialAmbient"];
            MaterialDiffuseParam = mainEffect.Parameters["materialDiffuse"];
            WorldViewProjectionParam = mainEffect.Parameters["WorldViewProjection"];

            // Fetching a technique does not make it current; the caller chooses which of the two
            // to apply.
            Technique_LambertWithShadows3x3PCF = mainEffect.Techniques["LambertWithShadows3x3PCF"];
            Technique_Instancing = mainEffect.Techniques["Instancing"];
        }

    }
}
