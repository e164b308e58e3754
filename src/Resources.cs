using System.Drawing;

namespace SliderRegion
{
    /// <summary>
    /// The plug-in's images, read from the PNG files embedded in the assembly. The art is missing,
    /// so each file is a blank placeholder of one colour.
    /// </summary>
    internal static class Resources
    {
        public static readonly Bitmap menu = Load("menu");
        public static readonly Bitmap locked = Load("locked");
        public static readonly Bitmap thumb = Load("thumb");
        public static readonly Bitmap thumb_active = Load("thumb_active");

        private static Bitmap Load(string name)
        {
            // The stream stays open for the bitmap's lifetime, as GDI+ requires.
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("SliderRegion.Resources." + name + ".png"));
        }
    }
}
