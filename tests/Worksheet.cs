using System.Drawing;
using System.Linq;
using SMath.Controls;
using SMath.Manager;
using Xunit;

namespace SliderRegion.Tests
{
    /// <summary>A stand-in document with the plug-in loaded, as the worksheet window joins them.</summary>
    public class Worksheet
    {
        public readonly Implementer Plugin = new Implementer();
        public readonly Document Document = new Document();

        public Worksheet() { Plugin.Initialize(); }

        /// <summary>Runs "Controls" > "Slider" and places the region it hands back.</summary>
        public SliderRegion InsertSlider(int top = 60)
        {
            var args = new MenuButtonArgs { SessionProfile = Document.SessionProfile };
            Plugin.GetMenuItems(Document.SessionProfile)[0].Children.Single(b => b.Text == "Slider").Callback(args);
            args.CurrentRegion.Location = new Point(20, top);
            Document.Add(args.CurrentRegion);
            return (SliderRegion)args.CurrentRegion;
        }

        public MathRegion AddMath(string text, int top)
        {
            var region = new MathRegion(Document.SessionProfile, text) { Location = new Point(20, top) };
            Document.Add(region);
            return region;
        }

        public static void Type(RegionBase region, string text)
        {
            foreach (char c in text)
                region.OnKeyPress(new KeyPressEventOptions(c));
        }
    }
}
