// Stand-in for the host program (SMath Studio): the worksheet document with its evaluation, history
// and file, and the host's own math region. Worked out from what src/ calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;
using SMath.Manager;
using SMath.Math;

namespace SMath.Controls
{
    public class Document
    {
        public readonly List<RegionBase> Regions = new List<RegionBase>();
        public readonly SessionProfile SessionProfile = new SessionProfile();
        public readonly History History;
        public DocumentStatus Status;
        /// <summary>The window whose thread evaluates and repaints; null runs everything at once.</summary>
        public ISynchronizeInvoke Invoker;
        public event Action Invalidated;
        public event Action Evaluated;

        public Document() { History = new History(this); }

        public IEnumerable<RegionBase> InReadingOrder
        {
            get { return Regions.OrderBy(r => r.Location.Y).ThenBy(r => r.Location.X); }
        }

        public void Add(RegionBase region)
        {
            region.Parent = this;
            Regions.Add(region);
            History.Add(region.GetHistoryStep());
        }

        internal void Run(Action action)
        {
            if (Invoker != null && Invoker.InvokeRequired)
                Invoker.BeginInvoke(action, null);
            else
                action();
        }

        public void Invalidate()
        {
            Run(() => { if (Invalidated != null) Invalidated(); });
        }

        public void RequestEvaluation() { Run(Evaluate); }

        public void Evaluate()
        {
            var store = new Store();
            foreach (var region in InReadingOrder.OfType<RegionEvaluable>().Where(r => r.Evaluable).ToList())
            {
                region.ClearError();
                try
                {
                    region.OnEvaluation(store);
                }
                catch (Exception exception)
                {
                    region.ShowError(exception, null);
                }
            }
            if (Evaluated != null)
                Evaluated();
            Invalidate();
        }

        /// <summary>Reads a worksheet file: math regions, and the plug-in's regions by its TagName.</summary>
        public void Load(string path, IPluginCustomRegion plugin)
        {
            var xml = new XmlDocument();
            xml.Load(path);
            foreach (XmlElement holder in xml.DocumentElement.GetElementsByTagName("region"))
            {
                var element = holder.FirstChild as XmlElement;
                RegionBase region;
                if (element == null)
                    continue;
                if (element.Name == "math")
                    region = new MathRegion(SessionProfile, element.InnerText);
                else if (element.Name == plugin.TagName)
                {
                    region = plugin.CreateNew(SessionProfile);
                    region.FromXml(new StorageReader(element), new FileParsingContext());
                }
                else
                    continue;
                region.Location = new Point(int.Parse(holder.GetAttribute("left")), int.Parse(holder.GetAttribute("top")));
                Add(region);
            }
            Evaluate();
        }

        public void Save(string path, IPluginCustomRegion plugin)
        {
            var xml = new XmlDocument();
            xml.AppendChild(xml.CreateElement("worksheet"));
            foreach (var region in InReadingOrder)
            {
                var holder = xml.CreateElement("region");
                holder.SetAttribute("left", region.Location.X.ToString());
                holder.SetAttribute("top", region.Location.Y.ToString());
                var math = region as MathRegion;
                XmlElement element;
                if (math != null)
                {
                    element = xml.CreateElement("math");
                    element.InnerText = math.Text;
                }
                else if (region.GetType() == plugin.RegionType)
                {
                    element = xml.CreateElement(plugin.TagName);
                    region.ToXml(new StorageWriter(element), new FileParsingContext());
                }
                else
                    continue;
                holder.AppendChild(element);
                xml.DocumentElement.AppendChild(holder);
            }
            xml.Save(path);
        }
    }

    /// <summary>
    /// Undo and Redo through the regions' history steps. Undo applies, to the region of the undone
    /// step, its step before that; Redo applies the next step.
    /// </summary>
    public class History
    {
        private readonly Document document;
        private readonly List<HistoryStepBase> steps = new List<HistoryStepBase>();
        // Steps with the same unit are undone and redone together.
        private readonly List<int> units = new List<int>();
        private int position = -1, unit, depth;
        private bool applying;

        internal History(Document document) { this.document = document; }

        /// <summary>Steps added until the transaction is disposed form one unit; merged, they join the unit before it.</summary>
        public IDisposable CreateTransaction(bool merge)
        {
            if (depth++ == 0 && !merge)
                unit++;
            return new Transaction(this);
        }

        public void Add(HistoryStepBase step)
        {
            int stepUnit = depth > 0 ? unit : ++unit;
            document.Run(() =>
            {
                if (applying || step.Equals(LastStepOf(step.Region, position)))
                    return;
                steps.RemoveRange(position + 1, steps.Count - position - 1);
                units.RemoveRange(position + 1, units.Count - position - 1);
                steps.Add(step);
                units.Add(stepUnit);
                position++;
            });
        }

        private HistoryStepBase LastStepOf(RegionBase region, int last)
        {
            return steps.Take(last + 1).LastOrDefault(s => s.Region == region);
        }

        public void Undo()
        {
            Replay(() =>
            {
                int undone = units[position];
                while (position >= 0 && units[position] == undone)
                {
                    var step = steps[position--];
                    var previous = LastStepOf(step.Region, position);
                    if (previous != null)
                        previous.Apply(step.Region);
                }
            }, position >= 0);
        }

        public void Redo()
        {
            Replay(() =>
            {
                int redone = units[position + 1];
                while (position + 1 < steps.Count && units[position + 1] == redone)
                {
                    var step = steps[++position];
                    step.Apply(step.Region);
                }
            }, position + 1 < steps.Count);
        }

        private void Replay(Action replay, bool possible)
        {
            if (!possible)
                return;
            applying = true;
            try
            {
                replay();
            }
            finally
            {
                applying = false;
            }
        }

        private class Transaction : IDisposable
        {
            private History history;

            public Transaction(History history) { this.history = history; }

            public void Dispose()
            {
                if (history != null)
                    history.depth--;
                history = null;
            }
        }
    }

    /// <summary>
    /// The host's own math region: a definition "name:=expression", added to the store as its entry,
    /// or a display "expression=", which shows the computed number after the '='.
    /// </summary>
    public class MathRegion : RegionEvaluable
    {
        private static readonly SMath.Drawing.FontInfo Font = new SMath.Drawing.FontInfo("Arial", 10f, SMath.Drawing.FontfaceStyle.Regular);
        private string text;
        public string Result = "";

        public MathRegion(SessionProfile sessionProfile, string text) : base(sessionProfile) { Text = text; }
        public MathRegion(MathRegion region) : base(region) { Text = region.Text; }

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                Measure();
            }
        }

        public bool IsDisplay { get { return text.EndsWith("=") && !text.EndsWith(":="); } }

        /// <summary>The text as shown: a display ends with its result.</summary>
        public string DisplayText { get { return IsDisplay ? text + Result : text; } }

        public override RegionBase Clone() { return new MathRegion(this); }

        public override void OnEvaluation(Store store)
        {
            Result = "";
            if (IsDisplay)
            {
                var value = Computation.NumericCalculation(Entry.Create(TermsConverter.ToTerms(text.TrimEnd('='))), store).obj.ToDouble();
                Result = value.ToString("G10", CultureInfo.InvariantCulture).Replace('.', SessionProfile.DecimalSymbol);
            }
            else
            {
                var terms = TermsConverter.ToTerms(text);
                if (terms[terms.Length - 1].Text == ":=")
                {
                    var sides = Expression.Split(terms, terms.Length - 1);
                    if (sides[0].Length != 1 || sides[0][0].Type != TermType.Operand)
                        throw new MathException(Errors.SyntaxError);
                    store.AddDefinition(sides[0][0].Text, new Term[0], Entry.Create(sides[1]));
                }
            }
            Measure();
        }

        private void Measure()
        {
            using (var graphics = SMath.Drawing.Graphics.Specifics.GraphicsFromBitmap(SMath.Drawing.Graphics.Specifics.CreateBitmap(1, 1)))
                Size = Size.Ceiling(graphics.MeasureString(DisplayText.Length == 0 ? " " : DisplayText, Font)) + new Size(4, 4);
        }

        public override void OnPaint(PaintEventOptions e)
        {
            base.OnPaint(e);
            e.Graphics.DrawString(DisplayText, Font, SMath.Drawing.ColorBrushes.Black, e.ClipRectangle.X + 2, e.ClipRectangle.Y + 2, SMath.Drawing.StringOptions.GenericDefault);
        }

        /// <summary>Typing edits the text: Backspace deletes its last character.</summary>
        public override void OnKeyPress(KeyPressEventOptions e)
        {
            if (e.KeyChar == '\b')
                Text = text.Length == 0 ? text : text.Substring(0, text.Length - 1);
            else if (!char.IsControl(e.KeyChar))
                Text = text + e.KeyChar;
            else
                return;
            e.Handled = true;
            RequestEvaluation(true);
        }

        public override bool Paste(IClipboardManager clipboard)
        {
            var pasted = clipboard.GetData(System.Windows.Forms.DataFormats.UnicodeText) as string;
            if (string.IsNullOrEmpty(pasted))
                return false;
            Text = text + pasted.Trim();
            RequestEvaluation(true);
            return true;
        }
    }
}
