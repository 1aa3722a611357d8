/*
 * Turns GDI+ images and text into OpenGL textures, and parses integers or strings into booleans.
 * renderGLText draws a string onto a transparent bitmap sized to the measured text and passes it
 * to getTexture, which rescales the image to a power-of-two square and uploads it as a new
 * texture. Two static flags, shared by every caller, cap the texture side at 512 and request a
 * 16-bit internal format.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using Tao.OpenGl;

namespace Planar
{
    public static class funcs
    {
        #region "Gl Text"
        public static bool use512textureLimit = false;
        public static bool use16bitTextureLimit = false;
        /// <summary>
        /// Returns the one-element texture id array from getTexture; the bitmap, brush and graphics
        /// are disposed after upload, so only the GL texture remains.
        /// </summary>
        public static uint[] renderGLText(string text, Font font, Color colour)
        {
            Size textSize = TextRenderer.MeasureText(text, font);
            Bitmap texture = new Bitmap(textSize.Width, textSize.Height);

            System.Drawing.Graphics textDraw = System.Drawing.Graphics.FromImage(texture);
            textDraw.CompositingMode = CompositingMode.SourceOver;
            textDraw.SmoothingMode = SmoothingMode.AntiAlias;
            textDraw.TextRenderingHint = TextRenderingHint.AntiAlias;
            textDraw.CompositingQuality = CompositingQuality.HighQuality;
            // Clearing to fully transparent keeps the area around the glyphs see-through once
            // uploaded as RGBA.
            textDraw.Clear(Color.FromArgb(0, 0, 0, 0));
            SolidBrush brush = new SolidBrush(colour);
            textDraw.DrawString(text, font, brush, new Point(0, 0), StringFormat.GenericDefault);

            uint[] textTexture = funcs.getTexture(texture);

            textDraw.Dispose();
            brush.Dispose();
            texture.Dispose();

            return textTexture;
        }
        #endregion

        #region "Strings"
        #region "Bool funcs"
        public static bool boolParse(int num)
        {
            if (num == 0)
                return false;
            else
                return true;
        }
        public static bool boolParse(string str)
        {
            // Only "0" or any casing of "false" gives false; every other string, including empty,
            // gives true, and null throws from ToLower.
            if (str == "0" | str.ToLower() == "false")
                return false;
            else
                return true;
        }
        #endregion
        #endregion

        #region "Texturing"
        public static uint[] getTexture(System.Drawing.Image img)
        {
            uint[] textures = new uint[1];

            int fullSize;
            if (use512textureLimit)
                fullSize = Math.Min(512, Math.Max(img.Width, img.Height));
            else
                fullSize = Math.Max(img.Width, img.Height);

            int size = 2;
            int pow = 0;
            // Finds the smallest power of two, at least 2, not below fullSize: a 300x100 image
            // gives fullSize 300 and size 512.
            while (size < fullSize)
            {
                pow++;
                size = (int)Math.Pow(2, pow);
            }

            // Stretches the image to a size-by-size square, so non-square images lose their aspect
            // ratio.
            Bitmap newImg = new Bitmap(img, new Size(size, size));

            // Move the bitmap data to texture memory
            BitmapData texData;
            Rectangle bounds = new Rectangle(0, 0, newImg.Width, newImg.Height);
            texData = newImg.LockBits(bounds, ImageLockMode.ReadOnly, newImg.PixelFormat);

            Gl.glGenTextures(1, textures); // Get A Free Texture ID
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textures[0]); // Bind This Texture

            // Generate The Texture
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_NEAREST); // Nearest Filtering
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_NEAREST); // Nearest Filtering
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP);
            // Byte alignment makes GL read the locked rows as tightly packed.
            Gl.glPixelStorei(Gl.GL_UNPACK_ALIGNMENT, 1);
            // With the 16-bit flag, GL stores 4 bits per channel (RGBA4) instead of the default
            // RGBA.
            if (use16bitTextureLimit)
                Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA4, newImg.Width, newImg.Height, 0, Gl.GL_BGRA, Gl.GL_UNSIGNED_BYTE, texData.Scan0);
            else
                Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, newImg.Width, newImg.Height, 0, Gl.GL_BGRA, Gl.GL_UNSIGNED_BYTE, texData.Scan0);

            newImg.UnlockBits(texData);
            newImg.Dispose();

            // The new texture is left bound to GL_TEXTURE_2D for the caller.
            return textures;
        }
        #endregion
    }
}
