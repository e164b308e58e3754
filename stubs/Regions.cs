// Stand-in for the host program (SMath Studio): the region base classes that a plug-in region
// derives from, their events and history steps. Worked out from what src/ calls.
using System;
using System.Drawing;
using SMath.Manager;
using SMath.Math;

namespace SMath.Controls
{
    public enum ElementPosition { Left, Top }
    public enum CursorType { Default, Selection }
    public enum DocumentStatus { Normal, Presentation }

    public delegate void RegionEventHandler(RegionBase region);
    public delegate void ErrorOccuredEventHandler(RegionEvaluable region, Exception exception, Term term, string message);

    public class PaintEventOptions
    {
        public SMath.Drawing.Graphics Graphics;
        /// <summary>The region's rectangle on the worksheet.</summary>
        public Rectangle ClipRectangle;

        public PaintEventOptions(SMath.Drawing.Graphics graphics, Rectangle clipRectangle) { Graphics = graphics; ClipRectangle = clipRectangle; }
    }

    public class MouseEventOptions
    {
        /// <summary>Relative to the region's top-left corner.</summary>
        public Point Location;

        public MouseEventOptions(Point location) { Location = location; }
    }

    public class KeyPressEventOptions
    {
        public char KeyChar;
        public bool Handled;

        public KeyPressEventOptions(char keyChar) { KeyChar = keyChar; }
    }

    public interface IRegionForViewer
    {
        bool CreateControlContent(System.Windows.Forms.Control control, ref bool showOrdinal);
    }

    public abstract class RegionBase
    {
        private Size size;
        private bool focused;
        private Document parent;
        /// <summary>The region that holds this one (a canvas or a description); it lends its Parent.</summary>
        internal RegionBase Container;

        public SessionProfile SessionProfile { get; private set; }
        /// <summary>The region's top-left corner on the worksheet.</summary>
        public Point Location { get; set; }
        public bool Border;
        public bool Evaluable = true;

        protected RegionBase(SessionProfile sessionProfile) { SessionProfile = sessionProfile; }

        protected RegionBase(RegionBase region)
        {
            SessionProfile = region.SessionProfile;
            size = region.size;
            Border = region.Border;
            Evaluable = region.Evaluable;
        }

        public virtual Size Size { get { return size; } set { size = value; } }
        public Rectangle InnerBounds { get { return new Rectangle(Point.Empty, Size); } }

        public virtual bool Focused { get { return focused; } set { focused = value; } }

        public Document Parent
        {
            get { return parent ?? (Container == null ? null : Container.Parent); }
            internal set { parent = value; }
        }

        public void Invalidate()
        {
            if (Parent != null)
                Parent.Invalidate();
        }

        protected internal virtual void Resize() { Invalidate(); }

        public virtual void OnPaint(PaintEventOptions e)
        {
            if (Border)
                e.Graphics.DrawLine(new SMath.Drawing.ColorPen(Color.LightGray, 1), e.ClipRectangle.Left, e.ClipRectangle.Bottom, e.ClipRectangle.Right, e.ClipRectangle.Bottom);
        }

        public virtual void OnMouseDown(MouseEventOptions e) { }
        public virtual void OnMouseUp(MouseEventOptions e) { }
        public virtual void OnMouseMove(MouseEventOptions e) { }
        public virtual bool OnMouseWheel(MouseEventOptions e, int delta) { return false; }
        public virtual void OnKeyPress(KeyPressEventOptions e) { }
        public virtual bool Paste(IClipboardManager clipboard) { return false; }
        public virtual void FromXml(StorageReader storage, FileParsingContext parsingContext) { }
        public virtual void ToXml(StorageWriter storage, FileParsingContext parsingContext) { }

        public abstract RegionBase Clone();

        public virtual HistoryStepBase GetHistoryStep() { return new HistoryStepBase(this); }

        public void CreateHistoryStep(string name)
        {
            if (Parent != null)
                Parent.History.Add(GetHistoryStep());
        }

        /// <summary>Asks the document to evaluate again, or only to repaint.</summary>
        public void RequestEvaluation(bool recalculate)
        {
            if (Parent != null && recalculate)
                Parent.RequestEvaluation();
            else
                Invalidate();
        }
    }

    public abstract class RegionEvaluable : RegionBase
    {
        public string ErrorText { get; private set; }
        /// <summary>-1 while there is no error.</summary>
        public int ErrorId { get; private set; }
        public event ErrorOccuredEventHandler ErrorOccured;

        protected RegionEvaluable(SessionProfile sessionProfile) : base(sessionProfile) { ErrorId = -1; }
        protected RegionEvaluable(RegionEvaluable region) : base(region) { ErrorId = -1; }

        public virtual void OnEvaluation(Store store) { }

        public void ShowError(Exception exception, Term term)
        {
            var mathException = exception as MathException;
            ErrorText = exception.Message;
            ErrorId = (int)(mathException == null ? Errors.Unknown : mathException.Error);
            if (ErrorOccured != null)
                ErrorOccured(this, exception, term, ErrorText);
            Invalidate();
        }

        internal void ClearError()
        {
            ErrorText = null;
            ErrorId = -1;
        }
    }

    /// <summary>A plain line of text, such as a region's description.</summary>
    public class TextRegion : RegionBase
    {
        public string Text = "";

        public TextRegion(SessionProfile sessionProfile) : base(sessionProfile) { }
        public TextRegion(TextRegion region) : base(region) { Text = region.Text; }

        public override RegionBase Clone() { return new TextRegion(this); }
    }

    /// <summary>
    /// A region that holds a named canvas: the canvas sits at the region's top-left corner, and the
    /// region is the canvas plus (10, 8). Its name is typed into it or pasted.
    /// </summary>
    public abstract class RegionHolder<T> : RegionEvaluable where T : RegionEvaluable
    {
        private static readonly Size Margin = new Size(10, 8);
        protected T canv;
        private string name = "";

        public TextRegion Description;
        public bool ShowDescription;
        public ElementPosition DescriptionLocation = ElementPosition.Top;
        public event RegionEventHandler FocusChanged;

        protected RegionHolder(SessionProfile sessionProfile) : base(sessionProfile)
        {
            canv = (T)Activator.CreateInstance(typeof(T), sessionProfile);
            Description = new TextRegion(sessionProfile);
            Attach();
        }

        protected RegionHolder(RegionHolder<T> region) : base(region)
        {
            canv = (T)region.canv.Clone();
            name = region.name;
            Description = new TextRegion(region.Description);
            ShowDescription = region.ShowDescription;
            DescriptionLocation = region.DescriptionLocation;
            Attach();
        }

        private void Attach()
        {
            canv.Container = this;
            Description.Container = this;
        }

        public T GetCanvas() { return canv; }

        /// <summary>The variable name as terms; "#" until one is typed.</summary>
        public Term[] Terms { get { return new[] { new Term(name.Length == 0 ? "#" : name, TermType.Operand, 0) }; } }

        public string DescriptionText { get { return Description.Text; } set { Description.Text = value; } }

        public override Size Size
        {
            get { return canv.Size + Margin; }
            set
            {
                canv.Size = value - Margin;
                canv.Resize();
            }
        }

        public override bool Focused
        {
            get { return base.Focused; }
            set
            {
                if (value == base.Focused)
                    return;
                base.Focused = value;
                if (FocusChanged != null)
                    FocusChanged(this);
            }
        }

        public CursorType GetCursorType(MouseEventOptions e)
        {
            return canv.InnerBounds.Contains(e.Location) ? CursorType.Selection : CursorType.Default;
        }

        /// <summary>Measures the label beside the canvas: the description, or else the name.</summary>
        public void PrePainter()
        {
            using (var graphics = SMath.Drawing.Graphics.Specifics.GraphicsFromBitmap(SMath.Drawing.Graphics.Specifics.CreateBitmap(1, 1)))
                Description.Size = Size.Ceiling(graphics.MeasureString(Label, LabelFont));
        }

        private string Label { get { return ShowDescription ? DescriptionText : Terms[0].Text; } }

        private static readonly SMath.Drawing.FontInfo LabelFont = new SMath.Drawing.FontInfo("Arial", 10f, SMath.Drawing.FontfaceStyle.Regular);

        public override void OnPaint(PaintEventOptions e)
        {
            canv.OnPaint(new PaintEventOptions(e.Graphics, new Rectangle(e.ClipRectangle.Location, canv.Size)));
            PrePainter();
            var label = Description.Size;
            var at = DescriptionLocation == ElementPosition.Left
                ? new PointF(e.ClipRectangle.X - label.Width - 2, e.ClipRectangle.Y + (canv.Size.Height - label.Height) / 2f)
                : new PointF(e.ClipRectangle.X, e.ClipRectangle.Y - label.Height);
            e.Graphics.DrawString(Label, LabelFont, SMath.Drawing.ColorBrushes.Black, at.X, at.Y, SMath.Drawing.StringOptions.GenericDefault);
        }

        /// <summary>A letter, a digit or '_' is added to the name; Backspace deletes its last character.</summary>
        public override void OnKeyPress(KeyPressEventOptions e)
        {
            if (char.IsLetterOrDigit(e.KeyChar) || e.KeyChar == '_')
                SetName(name + e.KeyChar);
            else if (e.KeyChar == '\b' && name.Length > 0)
                SetName(name.Substring(0, name.Length - 1));
            else
                return;
            e.Handled = true;
        }

        public override bool Paste(IClipboardManager clipboard)
        {
            var text = clipboard.GetData(System.Windows.Forms.DataFormats.UnicodeText) as string;
            if (string.IsNullOrEmpty(text))
                return false;
            SetName(text.Trim());
            return true;
        }

        private void SetName(string value)
        {
            name = value;
            RequestEvaluation(true);
        }

        public override void OnEvaluation(Store store)
        {
            canv.OnEvaluation(store);
            Invalidate();
        }

        public override void FromXml(StorageReader storage, FileParsingContext parsingContext)
        {
            name = storage.Properties.GetString("name");
            ShowDescription = storage.Properties.ContainsKey("description");
            DescriptionText = storage.Properties.GetString("description");
            Evaluable = storage.Properties.GetBoolean("evaluable", true);
            Size = new Size(storage.Properties.GetInt32("width", Size.Width), storage.Properties.GetInt32("height", Size.Height));
        }

        public override void ToXml(StorageWriter storage, FileParsingContext parsingContext)
        {
            storage.Properties.SetString("name", name);
            if (ShowDescription)
                storage.Properties.SetString("description", DescriptionText);
            storage.Properties.SetBoolean("evaluable", Evaluable);
            storage.Properties.SetString("width", Size.Width.ToString());
            storage.Properties.SetString("height", Size.Height.ToString());
        }
    }

    public class HistoryStepBase
    {
        public readonly RegionBase Region;

        public HistoryStepBase(RegionBase region) { Region = region; }

        public virtual void Apply(RegionBase region) { region.Invalidate(); }

        public override bool Equals(object obj)
        {
            var step = obj as HistoryStepBase;
            return step != null && step.Region == Region && step.GetType() == GetType();
        }

        public override int GetHashCode() { return Region.GetHashCode(); }
    }
}
