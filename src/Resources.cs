using System.Drawing;

namespace SliderRegion
{
    /// <summary>
    /// The plug-in's images, read from the PNG files embedded in the assembly. The art is missing,
    /// so each file is a blank placeholder of one colour.
    /// </summary>
    internal static class Resources
    {
        public static Bitmap menu { get; } = Load("menu");
        public static Bitmap locked { get; } = Load("locked");
        public static Bitmap thumb { get; } = Load("thumb");
        public static Bitmap thumb_active { get; } = Load("thumb_active");

        private static Bitmap Load(string name)
        {
            // The stream stays open for the bitmap's lifetime, as GDI+ requires.
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("SliderRegion.Resources." + name + ".png"));
        }
    }
}
