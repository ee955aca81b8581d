/*
 * Builds a radial falloff kernel once as a single-channel float texture. On each call it draws
 * every trail point as a point sprite carrying that kernel into a framebuffer object backed by an
 * R32f renderbuffer. Additive blending leaves each pixel with the summed, intensity-scaled kernel
 * values of all nearby points, which are read back into the caller's array and divided by their
 * maximum. The framebuffer and renderbuffer handles are created on the first splat and reused
 * after that, and the normalizing variant also keeps the result as a texture. Construction and
 * every call need a current GL context.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics;

namespace KDEBundling
{
    /// <summary>
    /// Splats trail points as textured point sprites into an offscreen R32f buffer and reads the
    /// summed density back.
    /// </summary>
    public class FBOAcc
    {
        /// <summary>
        /// Zero means not yet created; the splat methods generate these on first use and Release
        /// deletes them.
        /// </summary>
        private uint FBOHandle = 0;
        private uint Renderbuffer = 0;

        /// <summary>
        /// Side length in texels of the square kernel texture, independent of the accumulation
        /// width.
        /// </summary>
        private const int kernelTextureSize = 100;
        private int TextureSpriteId;
        /// <summary>
        /// Created on the first call of the normalizing splat and overwritten by each later one.
        /// </summary>
        private int TextureMapId;

        /// <summary>
        /// The renderbuffer and viewport use this width while the readback uses texW; both must
        /// match the map buffer length.
        /// </summary>
        private int AccTexSize = 500;

        /// <summary>
        /// textW only sets the renderbuffer and viewport size for later splats; the kernel texture
        /// is always 100 x 100.
        /// </summary>
        public FBOAcc(int textW)
        {
            // Nothing is allocated yet when called here, so all handles are still zero.
            this.Release();
            float[] kernelTexture = CreateKernelBmp(kernelTextureSize);
            LoadR32Texture(out TextureSpriteId, kernelTextureSize,kernelTexture);
            AccTexSize = textW;
        }

        /// <summary>
        /// Zero handles are skipped, so this can run before anything has been created.
        /// </summary>
        public void Release()
        {
            if (FBOHandle != 0)
                GL.Ext.DeleteFramebuffers(1, ref FBOHandle);
            if (Renderbuffer != 0)
                GL.Ext.DeleteRenderbuffers(1, ref Renderbuffer);
            if (TextureSpriteId != 0)
                GL.DeleteTexture(TextureSpriteId);
            if (TextureMapId != 0)
                GL.DeleteTexture(TextureMapId);
        }

        /// <summary>
        /// Radial kernel 1 - d^4, zero at and beyond the radius; with size 100 the centre is 1 and
        /// half radius gives 0.9375.
        /// </summary>
        private float[] CreateKernelBmp(int textW)
        {
            // Cell (i, j) is stored at i + j * textW, so i runs along the fastest axis.
            float[] kernelTexture = new float[textW * textW];

            // With size 100 the centre sits at texel 50, so column 0 is exactly on the circle and
            // gets 0, while column 99 still holds 1 - 0.98^4, about 0.078.
            int radius = textW / 2;
            int IndexFastest = 0;
            for (int i = 0; i < textW; i++)
            {
                for (int j = 0; j < textW; j++)
                {
                    // Distance is scaled by the radius, so it is 0 at the centre and 1 on the
                    // circle; texel (75, 50) gives 25/50 = 0.5.
                    double dist = Math.Sqrt((i - radius) * (i - radius) + (j - radius) * (j - radius)) / radius;
                    IndexFastest = i + j * textW;
                    if (dist < 1.0d)
                    {
                        kernelTexture[IndexFastest] = (float)(1.0d - Math.Pow(dist, 4));
                    }
                    else
                        kernelTexture[IndexFastest] = 0.0f;
                }
            }

            return kernelTexture;
        }
        /// <summary>
        /// Creates a new texture name, uploads a single-channel float image with one level and no
        /// mipmaps, and sets linear filtering; the texture stays bound on return.
        /// </summary>
        private void LoadR32Texture(out int textureID, int textW, float[] text)
        {
            textureID = GL.GenTexture();
            GL.BindTexture(TextureTarget.Texture2D, textureID);
            GL.TexImage2D<float>(TextureTarget.Texture2D, 0, PixelInternalFormat.R32f, textW, textW, 0,
            PixelFormat.Red, PixelType.Float, text);

            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            
        }

        /// <summary>
        /// accF must hold at least texW * texW floats and receives the max-normalized density;
        /// trail coordinates are expected in the unit square.
        /// </summary>
        public void ComputeSplatting(int texW, float kernelSize, Record[][] recs, float[] accF)
        {
            // Kept between calls, so repeated passes reuse one framebuffer object.
            if (FBOHandle == 0)
                GL.Ext.GenFramebuffers(1, out FBOHandle);
            GL.Ext.BindFramebuffer(FramebufferTarget.FramebufferExt, FBOHandle);

            if (Renderbuffer == 0)
                GL.Ext.GenRenderbuffers(1, out Renderbuffer);
            GL.Ext.BindRenderbuffer(RenderbufferTarget.RenderbufferExt, Renderbuffer);
            // Storage is specified again on every call, and the clear below then sets it to zero.
            GL.Ext.RenderbufferStorage(RenderbufferTarget.RenderbufferExt, RenderbufferStorage.R32f, AccTexSize, AccTexSize);
            GL.Ext.FramebufferRenderbuffer(FramebufferTarget.FramebufferExt, FramebufferAttachment.ColorAttachment0Ext,
                                               RenderbufferTarget.RenderbufferExt, Renderbuffer);

            GL.Enable(EnableCap.Blend);
            GL.Enable(EnableCap.PointSmooth);
            GL.Hint(HintTarget.PointSmoothHint, HintMode.Nicest);
            GL.Disable(EnableCap.DepthTest);
            // Additive blending sums overlapping sprites into density.
            GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.One);
            GL.BlendEquation(BlendEquationMode.FuncAdd); 


            GL.Viewport(0, 0, AccTexSize, AccTexSize);
            // Point size in pixels sets the kernel width; size 15 on a 100 map covers fifteen
            // percent of the square.
            GL.PointSize(kernelSize);

            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D, TextureSpriteId);
            GL.Enable(EnableCap.PointSprite);
            // Replaces point texture coordinates so each sprite samples the whole kernel.
            GL.TexEnv(TextureEnvTarget.PointSprite, TextureEnvParameter.CoordReplace, 1.0f);

            float clearColor = 0.0f;
            // Clears draw buffer 0 of the bound framebuffer so each call starts from an empty map.
            GL.ClearBuffer(ClearBuffer.Color, 0, ref clearColor);

            // Low intensity keeps sums from large point counts in range before normalization.
            float brushInt = 0.003f;
            // Only red survives in the R32f target, so this colour alone sets each point's
            // contribution.
            GL.Color3(brushInt, 0.0f, 0.0f);
            GL.Begin(BeginMode.Points);
            {
                // Maps unit coordinates to clip space: 0 goes to -1, 0.5 to 0 and 1 to 1; one
                // vertex per record, so cost grows with the total point count.
                foreach (var curLine in recs)
                    foreach (Record r in curLine)
                        GL.Vertex2(r.X * 2 - 1.0d, r.Y  * 2 - 1.0d);
            }
            GL.End();

            // Rows come back bottom first, so unit y 0 lands in row 0 of accF, matching the vertex
            // mapping above.
            GL.ReadPixels<float>(0, 0, texW, texW, PixelFormat.Red, PixelType.Float, accF);

            // Scales the map to 0..1; an empty map stays all zero.
            float maxAccu = accF.Max();
            // accF.Max throws if accF is empty; a zero maximum skips the division, which would
            // otherwise turn every cell into NaN.
            if (maxAccu!=0f)
            Parallel.For(0, accF.Length, (i) =>
            {
                accF[i] /= maxAccu;
            });

            // Restores the default framebuffer so later drawing reaches the window; the viewport,
            // depth test and point smoothing keep the values set above.
            GL.Ext.BindFramebuffer(FramebufferTarget.FramebufferExt, 0);
            GL.Ext.BindRenderbuffer(RenderbufferTarget.RenderbufferExt, 0);
            GL.BindTexture(TextureTarget.Texture2D, 0);
            GL.Disable(EnableCap.Blend);
            GL.PointSize(1.0f);
            GL.Disable(EnableCap.PointSprite);
            GL.Disable(EnableCap.Texture2D);
        }

        /// <summary>
        /// Runs the same splat and normalization as ComputeSplatting, then also stores the
        /// normalized map as a texW x texW R32f texture.
        /// </summary>
        public void ComputeSplattingWithMapNormalization(int texW, float kernelSize, Record[][] recs, float[] accF)
        {
            if (FBOHandle == 0)
                GL.Ext.GenFramebuffers(1, out FBOHandle);
            GL.Ext.BindFramebuffer(FramebufferTarget.FramebufferExt, FBOHandle);

            if (Renderbuffer == 0)
                GL.Ext.GenRenderbuffers(1, out Renderbuffer);
            GL.Ext.BindRenderbuffer(RenderbufferTarget.RenderbufferExt, Renderbuffer);
            GL.Ext.RenderbufferStorage(RenderbufferTarget.RenderbufferExt, RenderbufferStorage.R32f, AccTexSize, AccTexSize);
            GL.Ext.FramebufferRenderbuffer(FramebufferTarget.FramebufferExt, FramebufferAttachment.ColorAttachment0Ext,
                                               RenderbufferTarget.RenderbufferExt, Renderbuffer);

            GL.Enable(EnableCap.Blend);
            GL.Enable(EnableCap.PointSmooth);
            GL.Hint(HintTarget.PointSmoothHint, HintMode.Nicest);
            GL.Disable(EnableCap.DepthTest);
            GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.One);
            GL.BlendEquation(BlendEquationMode.FuncAdd);

            GL.Viewport(0, 0, AccTexSize, AccTexSize);
            GL.PointSize(kernelSize);

            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D, TextureSpriteId);
            GL.Enable(EnableCap.PointSprite);
            GL.TexEnv(TextureEnvTarget.PointSprite, TextureEnvParameter.CoordReplace, 1.0f);

            float clearColor = 0.0f;
            GL.ClearBuffer(ClearBuffer.Color, 0, ref clearColor);

            float brushInt = 0.003f;
            GL.Color3(brushInt, 0.0f, 0.0f);
            GL.Begin(BeginMode.Points);
            {
                foreach (var curLine in recs)
                    foreach (Record r in curLine)
                        GL.Vertex2(r.X * 2 - 1.0d, r.Y * 2 - 1.0d);
            }
            GL.End();

            GL.ReadPixels<float>(0, 0, texW, texW, PixelFormat.Red, PixelType.Float, accF);
            float maxAccu = accF.Max();
            if (maxAccu!=0f)
            Parallel.For(0, accF.Length, (i) =>
            {
                accF[i] /= maxAccu;
            });

            GL.Ext.BindFramebuffer(FramebufferTarget.FramebufferExt, 0);
            GL.Ext.BindRenderbuffer(RenderbufferTarget.RenderbufferExt, 0);
            GL.BindTexture(TextureTarget.Texture2D, 0);

            // Uploads the normalized map into its own texture; renderbuffer and texture names are
            // counted apart, so the renderbuffer's name may be the kernel sprite's.
            if (TextureMapId == 0)
                TextureMapId = GL.GenTexture();
            GL.BindTexture(TextureTarget.Texture2D, TextureMapId);
            // Specified again with the full array on every call, so the texture always matches the
            // latest map, whatever its width.
            GL.TexImage2D<float>(TextureTarget.Texture2D, 0, PixelInternalFormat.R32f, texW, texW, 0,
            PixelFormat.Red, PixelType.Float, accF);

            GL.BindTexture(TextureTarget.Texture2D, 0);

            // Undoes only the state enabled above.
            GL.Disable(EnableCap.Blend);
            GL.PointSize(1.0f);
            GL.Disable(EnableCap.PointSprite);
            GL.Disable(EnableCap.Texture2D);
        }
    }
}
