using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace braraVia.Common
{
    /// <summary>
    /// Image helpers and the icons of this library.
    /// </summary>
    public static class ImageFile
    {
        /// <summary>
        /// An icon of this library by its resource name (e.g. "icoSearch_bytes"), embedded as
        /// braraVia.Resources.&lt;name&gt;. The product's icon images are not part of the sources;
        /// for a missing one a blank 16x16 image stands in.
        /// </summary>
        public static Bitmap GetNet10Bitmap(string name)
        {
            using (Stream s = typeof(ImageFile).Assembly.GetManifestResourceStream("braraVia.Resources." + name))
            {
                if (s == null) return new Bitmap(16, 16);
                using (Image img = Image.FromStream(s)) return new Bitmap(img);
            }
        }

        /// <summary>An icon of this library by its resource name, see GetNet10Bitmap.</summary>
        public static Icon GetNet10Icon(string name)
        {
            using (Bitmap bmp = GetNet10Bitmap(name)) return Icon.FromHandle(bmp.GetHicon());
        }

        /// <summary>The icon as an image (null for none).</summary>
        public static Image RessourceImage(Icon icon)
        {
            return icon?.ToBitmap();
        }

        /// <summary>A copy of the image that fits into width x height, keeping its proportions.</summary>
        public static Image ScaleProportionally(Image image, int width, int height)
        {
            double scale = Math.Min((double)width / image.Width, (double)height / image.Height);
            Bitmap result = new Bitmap(Math.Max(1, (int)Math.Round(image.Width * scale)), Math.Max(1, (int)Math.Round(image.Height * scale)));
            using (Graphics g = Graphics.FromImage(result))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, 0, 0, result.Width, result.Height);
            }
            return result;
        }

        /// <summary>
        /// Writes a thumbnail of at most size x size pixels of the image file; without a target,
        /// beside it as &lt;name&gt;_thumb.png. Returns the thumbnail file, or null on an error.
        /// </summary>
        public static string CreateThumbnail(string file, int size, string target = null)
        {
            try
            {
                target = string.IsNullOrEmpty(target) ? file.FileNameReplaceExtension("_thumb.png") : target;
                using (Image img = Image.FromFile(file))
                using (Image thumb = ScaleProportionally(img, size, size))
                    thumb.Save(target, FormatOf(target));
                return target;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Writes a copy of the image in which the given colour is transparent (as PNG unless the target names a format).</summary>
        public static bool CreateTransparentImage(string source, string target, Color transparent)
        {
            try
            {
                using (Image img = Image.FromFile(source))
                using (Bitmap bmp = new Bitmap(img))
                {
                    bmp.MakeTransparent(transparent);
                    bmp.Save(target, FormatOf(target));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static ImageFormat FormatOf(string file)
        {
            switch (Path.GetExtension(file).ToLower())
            {
                case ".jpg":
                case ".jpeg": return ImageFormat.Jpeg;
                case ".bmp": return ImageFormat.Bmp;
                case ".gif": return ImageFormat.Gif;
                case ".tif":
                case ".tiff": return ImageFormat.Tiff;
                default: return ImageFormat.Png;
            }
        }
    }
}
