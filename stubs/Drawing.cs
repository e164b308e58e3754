// Stand-in for the host program (SMath Studio): drawing through System.Drawing, and the error label
// control. Worked out from what src/ calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SMath.Drawing
{
    public class BitmapImage
    {
        public readonly System.Drawing.Image Image;

        public BitmapImage(System.Drawing.Image image) { Image = image; }
    }

    public class ColorBrush
    {
        public readonly Color Color;

        public ColorBrush(Color color) { Color = color; }
    }

    public static class ColorBrushes
    {
        public static readonly ColorBrush Black = new ColorBrush(Color.Black);
        public static readonly ColorBrush White = new ColorBrush(Color.White);
        public static readonly ColorBrush Red = new ColorBrush(Color.Red);
        public static readonly ColorBrush LightGray = new ColorBrush(Color.LightGray);
    }

    public class ColorPen
    {
        public readonly Color Color;
        public readonly float Width;

        public ColorPen(Color color, float width) { Color = color; Width = width; }
    }

    public enum FontfaceStyle { Regular, Bold }

    public class FontInfo
    {
        public readonly string Family;
        public readonly float Size;
        public readonly FontfaceStyle Style;

        public FontInfo(string family, float size, FontfaceStyle style) { Family = family; Size = size; Style = style; }

        public Font ToFont()
        {
            return new Font(Family, Size, Style == FontfaceStyle.Bold ? FontStyle.Bold : FontStyle.Regular);
        }
    }

    public class StringOptions
    {
        public static StringOptions GenericDefault { get { return new StringOptions(); } }
    }

    /// <summary>Wraps a System.Drawing.Graphics.</summary>
    public class Graphics : IDisposable
    {
        private readonly System.Drawing.Graphics graphics;

        public Graphics(System.Drawing.Graphics graphics) { this.graphics = graphics; }

        public void FillRectangle(ColorBrush brush, float x, float y, float width, float height)
        {
            using (var native = new SolidBrush(brush.Color))
                graphics.FillRectangle(native, x, y, width, height);
        }

        public void DrawString(string text, FontInfo font, ColorBrush brush, float x, float y, StringOptions options)
        {
            using (var native = new SolidBrush(brush.Color))
            using (var nativeFont = font.ToFont())
                graphics.DrawString(text, nativeFont, native, x, y);
        }

        public void DrawImage(BitmapImage image, float x, float y)
        {
            graphics.DrawImage(image.Image, x, y, image.Image.Width, image.Image.Height);
        }

        public void DrawLine(ColorPen pen, float x1, float y1, float x2, float y2)
        {
            using (var native = new Pen(pen.Color, pen.Width))
                graphics.DrawLine(native, x1, y1, x2, y2);
        }

        public SizeF MeasureString(string text, FontInfo font)
        {
            using (var nativeFont = font.ToFont())
                return graphics.MeasureString(text, nativeFont);
        }

        public void Dispose() { graphics.Dispose(); }

        public static class Specifics
        {
            public static string GenericMonospace { get { return FontFamily.GenericMonospace.Name; } }

            public static BitmapImage BitmapFromNativeImage(System.Drawing.Image image) { return new BitmapImage(image); }

            public static BitmapImage CreateBitmap(int width, int height) { return new BitmapImage(new Bitmap(width, height)); }

            public static Graphics GraphicsFromBitmap(BitmapImage bitmap) { return new Graphics(System.Drawing.Graphics.FromImage(bitmap.Image)); }
        }
    }

    public static class GraphicsExtensions
    {
        public static void DrawImage(this Graphics graphics, System.Drawing.Image image, float x, float y)
        {
            graphics.DrawImage(Graphics.Specifics.BitmapFromNativeImage(image), x, y);
        }
    }
}

namespace SMath.UI
{
    /// <summary>A label whose MakeImage draws its Text into an image.</summary>
    public class ErrorControl : Control
    {
        public System.Drawing.Image MakeImage()
        {
            using (var measure = System.Drawing.Graphics.FromImage(new Bitmap(1, 1)))
            {
                var size = Size.Ceiling(measure.MeasureString(Text, Font));
                var image = new Bitmap(System.Math.Max(1, size.Width), System.Math.Max(1, size.Height));
                using (var graphics = System.Drawing.Graphics.FromImage(image))
                using (var brush = new SolidBrush(ForeColor))
                {
                    graphics.Clear(Color.LightYellow);
                    graphics.DrawString(Text, Font, brush, 0, 0);
                }
                return image;
            }
        }
    }
}
