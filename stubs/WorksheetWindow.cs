// Stand-in for the host program (SMath Studio): a plain worksheet window that loads a plug-in, and
// a read-only viewer. Worked out from what src/ calls.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SMath.Manager;

namespace SMath.Controls
{
    public class WorksheetWindow : Form, IClipboardManager
    {
        private const int Corner = 6;
        private readonly IPluginCustomRegion plugin;
        private readonly Panel sheet = new DoubleBufferedPanel { Dock = DockStyle.Fill, BackColor = Color.White };
        private Document document;
        private string path;
        private RegionBase focused, pressed, resizing;
        private Point lastClick = new Point(20, 20), resizeStart;
        private Size resizeFrom;

        public WorksheetWindow(IPluginCustomRegion plugin, string path)
        {
            this.plugin = plugin;
            Text = "Worksheet";
            ClientSize = new Size(640, 480);
            KeyPreview = true;
            var menu = new MenuStrip();
            menu.Items.Add(new ToolStripMenuItem("File", null,
                new ToolStripMenuItem("Open...", null, (s, e) => Ask(new OpenFileDialog(), Open)),
                new ToolStripMenuItem("Save...", null, (s, e) => Ask(new SaveFileDialog { FileName = this.path }, file => document.Save(file, plugin)))));
            menu.Items.Add(new ToolStripMenuItem("Edit", null,
                new ToolStripMenuItem("Undo", null, (s, e) => document.History.Undo()),
                new ToolStripMenuItem("Redo", null, (s, e) => document.History.Redo()),
                new ToolStripMenuItem("Paste", null, (s, e) => { if (focused != null) focused.Paste(this); }),
                new ToolStripMenuItem("Duplicate", null, (s, e) => Duplicate())));
            menu.Items.AddRange(plugin.GetMenuItems(new SessionProfile()).Select(ToMenuItem).ToArray());
            sheet.Paint += PaintSheet;
            sheet.MouseDown += PressSheet;
            sheet.MouseMove += MoveOverSheet;
            sheet.MouseUp += ReleaseSheet;
            sheet.MouseWheel += (s, e) => { var region = focused ?? RegionAt(e.Location); if (region != null) region.OnMouseWheel(Relative(region, e.Location), e.Delta); };
            Controls.Add(sheet);
            Controls.Add(menu);
            MainMenuStrip = menu;
            Open(path);
        }

        public object GetData(string format) { return Clipboard.GetData(format); }

        private static void Ask(FileDialog dialog, Action<string> action)
        {
            // This stub's dialogs filter for *.xml worksheets, while SMath Studio saves and opens
            // its worksheets as .sm files.
            dialog.Filter = "Worksheets (*.xml)|*.xml|All files|*.*";
            if (dialog.ShowDialog() == DialogResult.OK)
                action(dialog.FileName);
        }

        private void Open(string file)
        {
            path = file;
            focused = pressed = resizing = null;
            document = new Document { Invoker = this };
            document.Invalidated += sheet.Invalidate;
            document.Evaluated += () => PrintResults(document);
            if (file != null)
                document.Load(file, plugin);
            sheet.Invalidate();
        }

        /// <summary>One line a display region ("x=42") and one a region error ("error: ...").</summary>
        public static void PrintResults(Document document)
        {
            foreach (var region in document.InReadingOrder.OfType<RegionEvaluable>())
            {
                var math = region as MathRegion;
                if (region.ErrorText != null)
                    Console.WriteLine("error: " + region.ErrorText);
                else if (math != null && math.IsDisplay)
                    Console.WriteLine(math.DisplayText);
            }
        }

        private ToolStripMenuItem ToMenuItem(MenuButton button)
        {
            var item = new ToolStripMenuItem(button.Text, button.Icon == null ? null : button.Icon.Image);
            item.DropDownItems.AddRange(button.Children.Select(ToMenuItem).ToArray());
            if (button.Callback != null)
                item.Click += (s, e) => Run(button, focused);
            return item;
        }

        /// <summary>Runs a menu callback; a region that it hands back is inserted where the worksheet was last clicked.</summary>
        private void Run(MenuButton button, RegionBase current)
        {
            var args = new MenuButtonArgs { SessionProfile = document.SessionProfile, CurrentRegion = current };
            button.Callback(args);
            if (args.CurrentRegion != null && !document.Regions.Contains(args.CurrentRegion))
                Insert(args.CurrentRegion, lastClick);
        }

        private void Insert(RegionBase region, Point location)
        {
            region.Location = location;
            document.Add(region);
            Focus(region);
            document.Evaluate();
        }

        private void Duplicate()
        {
            if (focused != null)
                Insert(focused.Clone(), new Point(focused.Location.X, focused.Location.Y + focused.Size.Height + 10));
        }

        private void Focus(RegionBase region)
        {
            if (focused != null)
                focused.Focused = false;
            focused = region;
            if (region != null)
                region.Focused = true;
            sheet.Invalidate();
        }

        private RegionBase RegionAt(Point point)
        {
            return document.Regions.LastOrDefault(r => new Rectangle(r.Location, r.Size).Contains(point));
        }

        private static MouseEventOptions Relative(RegionBase region, Point point)
        {
            return new MouseEventOptions(new Point(point.X - region.Location.X, point.Y - region.Location.Y));
        }

        private void PressSheet(object sender, MouseEventArgs e)
        {
            sheet.Focus();
            var region = RegionAt(e.Location);
            if (region == null)
            {
                lastClick = e.Location;
                Focus(null);
                return;
            }
            Focus(region);
            if (e.Button == MouseButtons.Right)
            {
                var menu = new ContextMenuStrip();
                foreach (var button in plugin.GetContextMenuItems(new MenuContext()))
                    menu.Items.Add(button.Text, null, (s, a) => Run(button, region));
                menu.Show(sheet, e.Location);
            }
            else if (new Rectangle(region.Location + region.Size - new Size(Corner, Corner), new Size(Corner, Corner)).Contains(e.Location))
            {
                resizing = region;
                resizeStart = e.Location;
                resizeFrom = region.Size;
            }
            else
            {
                pressed = region;
                region.OnMouseDown(Relative(region, e.Location));
            }
        }

        private void MoveOverSheet(object sender, MouseEventArgs e)
        {
            if (resizing != null)
            {
                resizing.Size = new Size(resizeFrom.Width + e.X - resizeStart.X, resizeFrom.Height + e.Y - resizeStart.Y);
                resizing.Resize();
                return;
            }
            var region = pressed ?? RegionAt(e.Location);
            if (region != null)
                region.OnMouseMove(Relative(region, e.Location));
        }

        private void ReleaseSheet(object sender, MouseEventArgs e)
        {
            if (resizing != null)
                resizing.CreateHistoryStep("Resize");
            else if (pressed != null)
                pressed.OnMouseUp(Relative(pressed, e.Location));
            resizing = pressed = null;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (focused == null && !char.IsControl(e.KeyChar))
                Insert(new MathRegion(document.SessionProfile, ""), lastClick);
            if (focused == null)
                return;
            var options = new KeyPressEventOptions(e.KeyChar);
            focused.OnKeyPress(options);
            e.Handled = options.Handled;
        }

        private void PaintSheet(object sender, PaintEventArgs e)
        {
            var graphics = new SMath.Drawing.Graphics(e.Graphics);
            foreach (var region in document.Regions)
            {
                var bounds = new Rectangle(region.Location, region.Size);
                region.OnPaint(new PaintEventOptions(graphics, bounds));
                if (region == focused && region is MathRegion)
                    e.Graphics.DrawRectangle(Pens.Gray, bounds);
                var evaluable = region as RegionEvaluable;
                if (evaluable != null && evaluable.ErrorText != null)
                    e.Graphics.DrawString(evaluable.ErrorText, Font, Brushes.Red, bounds.Left, bounds.Bottom + 2);
            }
        }

        private class DoubleBufferedPanel : Panel
        {
            // Selectable, so that it takes the focus and with it the mouse wheel.
            public DoubleBufferedPanel()
            {
                DoubleBuffered = true;
                SetStyle(ControlStyles.Selectable, true);
            }
        }
    }

    /// <summary>A read-only window: a panel a slider, and a label a display region, kept up to date.</summary>
    public class ViewerWindow : Form
    {
        public ViewerWindow(IPluginCustomRegion plugin, string path)
        {
            Text = "Viewer";
            ClientSize = new Size(480, 360);
            var list = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            Controls.Add(list);
            var document = new Document { Invoker = this, Status = DocumentStatus.Presentation };
            document.Evaluated += () => WorksheetWindow.PrintResults(document);
            document.Load(path, plugin);
            foreach (var region in document.InReadingOrder)
            {
                var viewer = region as IRegionForViewer;
                var math = region as MathRegion;
                bool showOrdinal = true;
                var panel = new Panel { Width = 440, Height = 40 };
                if (viewer != null && viewer.CreateControlContent(panel, ref showOrdinal))
                    list.Controls.Add(panel);
                else if (math != null && math.IsDisplay)
                {
                    var label = new Label { AutoSize = true, Text = math.DisplayText };
                    document.Evaluated += () => label.Text = math.ErrorText ?? math.DisplayText;
                    list.Controls.Add(label);
                }
            }
        }
    }
}
