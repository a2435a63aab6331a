using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    /// <summary>
    /// Renders the scene's depth as seen from the directional light into a square texture, which the
    /// main effect samples to shade what the light cannot reach. The light's orthographic view is
    /// fitted around the camera's view volume each update.
    /// </summary>
    public class ShadowMap
    {
        GraphicsDevice device;
        RenderTarget2D shadowMapTarget;

        public ShadowMap(GraphicsDevice device, ContentManager content, int size)
        {
            this.device = device;
            shadowMapTarget = new RenderTarget2D(device, size, size, false, SurfaceFormat.Single, DepthFormat.Depth24);
            TexelSize = 1f / size;

            // Clip space (-1..1, y up) to texture space (0..1, y down), sampling texel centres.
            float offset = 0.5f + 0.5f / size;
            TextureScaleBiasMatrix = new Matrix(
                0.5f, 0, 0, 0,
                0, -0.5f, 0, 0,
                0, 0, 1, 0,
                offset, offset, 0, 1);
            LightViewProjectionMatrix = Matrix.Identity;
        }

        public float DepthBias { get; set; }

        public float TexelSize { get; private set; }

        public Matrix LightViewProjectionMatrix { get; private set; }

        public Matrix TextureScaleBiasMatrix { get; private set; }

        public Texture2D ShadowMapTexture
        {
            get { return shadowMapTarget; }
        }

        /// <summary>
        /// Fits the light's view around the corners of the camera's view volume, so everything the
        /// camera sees can cast and receive shadows.
        /// </summary>
        public void Update(Vector3 lightDirection, Matrix cameraViewProjection)
        {
            Matrix inverse = Matrix.Invert(cameraViewProjection);
            Vector3[] corners = new Vector3[8];
            Vector3 centre = Vector3.Zero;
            int k = 0;
            for (int x = -1; x <= 1; x += 2)
                for (int y = -1; y <= 1; y += 2)
                    for (int z = 0; z <= 1; z++)
                    {
                        Vector4 p = Vector4.Transform(new Vector4(x, y, z, 1), inverse);
                        corners[k] = new Vector3(p.X, p.Y, p.Z) / p.W;
                        centre += corners[k];
                        k++;
                    }
            centre /= corners.Length;

            Vector3 up = Math.Abs(Vector3.Dot(lightDirection, Vector3.UnitZ)) > 0.99f ? Vector3.UnitY : Vector3.UnitZ;
            Matrix lightView = Matrix.CreateLookAt(centre - lightDirection, centre, up);

            Vector3 min = new Vector3(float.MaxValue);
            Vector3 max = new Vector3(float.MinValue);
            foreach (var corner in corners)
            {
                Vector3 c = Vector3.Transform(corner, lightView);
                min = Vector3.Min(min, c);
                max = Vector3.Max(max, c);
            }

            // The light looks down -Z of its view, so the near plane is at -max.Z.
            Matrix lightProjection = Matrix.CreateOrthographicOffCenter(min.X, max.X, min.Y, max.Y, -max.Z, -min.Z);
            LightViewProjectionMatrix = lightView * lightProjection;
        }

        public void Begin(GraphicsDevice device)
        {
            device.SetRenderTarget(shadowMapTarget);
            device.Clear(Color.White);
            device.DepthStencilState = DepthStencilState.Default;
        }

        /// <summary>
        /// Draws the vertices with the shadow effect from the light's point of view. An effect
        /// that lacks one of the parameters simply does not get it.
        /// </summary>
        public void Draw(Effect shadowEffect, IRunVertexes vertices, Matrix world)
        {
            shadowEffect.Parameters["lightViewProjection"]?.SetValue(LightViewProjectionMatrix);
            shadowEffect.Parameters["world"]?.SetValue(world);
            shadowEffect.Parameters["WorldViewProjection"]?.SetValue(world * LightViewProjectionMatrix);

            foreach (var pass in shadowEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                vertices.Run();
            }
        }

        public void End()
        {
            device.SetRenderTarget(null);
        }
    }
}
