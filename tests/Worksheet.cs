/*
 * Joins the slider plug-in to a live document the way the worksheet window does, and gives the
 * tests helpers for inserting regions, typing, mouse points, driving the modal settings dialog and
 * a text-only clipboard. Test parallelization is turned off for the assembly, as the dialog helper
 * searches Application.OpenForms and relies on a message loop that tests would otherwise share.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SMath.Controls;
using SMath.Manager;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SliderRegion.Tests
{
    /// <summary>A stand-in document with the plug-in loaded, as the worksheet window joins them.</summary>
    public class Worksheet
    {
        public readonly Implementer Plugin = new Implementer();
        public readonly Document Document = new Document();

        /// <summary>
        /// Initialize runs before any menu item is asked for.
        /// </summary>
        public Worksheet() { Plugin.Initialize(); }

        /// <summary>Runs "Controls" > "Slider" and places the region it hands back, named when a name is given.</summary>
        public SliderRegion InsertSlider(string name = null, int top = 60)
        {
            var args = new MenuButtonArgs { SessionProfile = Document.SessionProfile };
            // The menu callback creates the region and hands it back through args.CurrentRegion.
            Plugin.GetMenuItems(Document.SessionProfile)[0].Children.Single(b => b.Text == "Slider").Callback(args);
            args.CurrentRegion.Location = new Point(20, top);
            Document.Add(args.CurrentRegion);
            // The name is typed key by key, as a user would enter it.
            if (name != null)
                Type(args.CurrentRegion, name);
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

        public static MouseEventOptions At(int x, int y) { return new MouseEventOptions(new Point(x, y)); }

        /// <summary>Acts on the settings dialog once open() has shown it, as a user would.</summary>
        public static void WithDialog(Action open, Action<FormSettings> act)
        {
            Exception failure = null;
            // A Forms timer ticks only through a message loop; it is started before open() so that
            // its ticks arrive while the dialog's loop runs.
            using (var timer = new Timer { Interval = 20 })
            {
                timer.Tick += (s, e) =>
                {
                    // Until the dialog is shown the tick finds no form and waits for the next 20
                    // ms.
                    var form = Application.OpenForms.OfType<FormSettings>().FirstOrDefault();
                    if (form == null)
                        return;
                    timer.Stop();
                    // A failing assertion closes the form, so open() can return and the failure is
                    // raised on the test's own path.
                    try { act(form); }
                    catch (Exception exception) { failure = exception; form.Close(); }
                };
                timer.Start();
                open();
            }
            if (failure != null)
                throw failure;
        }

        public static T Field<T>(Form form, string name) where T : Control
        {
            // Find searches nested controls; Single throws unless exactly one control has the
            // name.
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void Click(Form form, string button) { Field<Button>(form, button).PerformClick(); }
    }

    public class TextClipboard : IClipboardManager
    {
        private readonly string text;

        public TextClipboard(string text) { this.text = text; }

        /// <summary>
        /// Only a Unicode text request gets the text; any other format returns null.
        /// </summary>
        public object GetData(string format) { return format == DataFormats.UnicodeText ? text : null; }
    }
}
