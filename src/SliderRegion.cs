/*
 * Implements a worksheet slider region that binds a decimal value to a named variable and
 * redefines that variable on each evaluation. All slider state is held by the SliderCanvas owned
 * by the RegionHolder base, and this class forwards its properties to it. Input arrives by mouse
 * drag, mouse wheel or the +/- keys; wheel and key steps are debounced by a timer so that
 * recalculation runs once after the last step. On every evaluation the class first reads matrix or
 * system definitions from the store that can act as settings lists, then applies the one named by
 * SettingsVariable, then defines the variable. In a read-only viewer, CreateControlContent
 * replaces the drawing with a standard trackbar scaled to 0..200 and its own debounce timer.
 */
using SliderRegion.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using SMath.Controls;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using SMath.UI;

namespace SliderRegion
{
    /// <summary>
    /// Implements IRegionForViewer so a viewer can call CreateControlContent, which also switches
    /// the region into viewer mode.
    /// </summary>
    public class SliderRegion : RegionHolder<SliderCanvas>, IRegionForViewer
    {
        /// <summary>
        /// Cleared at the start of every evaluation and set only when the active settings list has
        /// an initial-value entry; ToXml writes "initialValue" only while it is true.
        /// </summary>
        public bool UseInitialValue = false;
        /// <summary>
        /// Bit flags for the current interaction; OnPaint treats any non-zero value as an active
        /// thumb, and OnMouseMove drags only while the value is exactly MouseDown.
        /// </summary>
        public ControlEvents ControlEvent = ControlEvents.None;
        /// <summary>
        /// Value captured on mouse press; OnMouseUp compares against it so a press and release that
        /// end on the same step causes no evaluation and no history step.
        /// </summary>
        private decimal _MouseDownValue;
        /// <summary>
        /// Set to true only by CreateControlContent; it suppresses worksheet invalidation, the
        /// focus marker, the double-click dialog, and it is the only state in which UpdateLayout
        /// does anything.
        /// </summary>
        private bool _IsViewerApplication;
        /// <summary>
        /// Debounce for wheel and key steps: each step stops and restarts it, so Tick, handled
        /// by UpdateOnMouseWheelStop on the window's thread, fires 500 ms after the last step.
        /// </summary>
        private System.Windows.Forms.Timer _MouseWheelTimer = new System.Windows.Forms.Timer() { Interval = 500 };
        /// <summary>
        /// Holds the formatted value; when the thumb label is off, OnPaint draws it as an image
        /// below the focused slider instead of adding it as a control.
        /// </summary>
        private ErrorControl _CurrentValueLabel = new ErrorControl();
        /// <summary>
        /// Used only in viewer mode; its 0..200 integer range is mapped back to decimals in the
        /// trackBarTimer handler.
        /// </summary>
        private TrackBarEx trackBar = new TrackBarEx();
        private Label lblDescription = new Label();
        private ToolTip toolTip = new ToolTip();
        /// <summary>
        /// Viewer debounce: every trackbar ValueChanged restarts it, so a drag evaluates once, 400
        /// ms after the trackbar stops moving.
        /// </summary>
        private System.Windows.Forms.Timer trackBarTimer = new System.Windows.Forms.Timer()
        {
            Interval = 400 // time in milliseconds
        };
        /// <summary>
        /// Enabled by a press on the canvas and disabled by its own Tick after the system's
        /// double-click time, so a second press while it runs is a double-click.
        /// </summary>
        private System.Windows.Forms.Timer doubleClickTimer = new System.Windows.Forms.Timer()
        {
            Interval = SystemInformation.DoubleClickTime
        };

        /// <summary>
        /// Like every property down to ShowTicksLabels, this stores nothing itself and reads and
        /// writes the canvas held in base.canv.
        /// </summary>
        public Size CanvSize
        {
            get
            {
                return base.canv.Size;
            }
            set
            {
                base.canv.Size = value;
            }
        }

        public Orientation Orientation
        {
            get
            {
                return base.canv.Orientation;
            }
            set
            {
                base.canv.Orientation = value;
            }
        }

        public int DecimalPlaces
        {
            get
            {
                return base.canv.DecimalPlaces;
            }
            set
            {
                base.canv.DecimalPlaces = value;
            }
        }

        public decimal MaxValue
        {
            get
            {
                return base.canv.MaxValue;
            }
            set
            {
                base.canv.MaxValue = value;
            }
        }

        public decimal MinValue
        {
            get
            {
                return base.canv.MinValue;
            }
            set
            {
                base.canv.MinValue = value;
            }
        }

        public decimal Value
        {
            get
            {
                return base.canv.Value;
            }
            set
            {
                base.canv.Value = value;
            }
        }

        public decimal Increment
        {
            get
            {
                return base.canv.Increment;
            }
            set
            {
                base.canv.Increment = value;
            }
        }

        /// <summary>
        /// Remembered so UpdateFromSettingsItems can tell whether the settings list changed its
        /// initial value since the last evaluation.
        /// </summary>
        public decimal InitialValue
        {
            get
            {
                return base.canv.InitialValue;
            }
            set
            {
                base.canv.InitialValue = value;
            }
        }

        /// <summary>
        /// Reset to false at each evaluation and set again only by a "value" entry in the settings
        /// list; while true, dragging and wheel or key steps only flash the lock indicator.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return base.canv.IsLocked;
            }
            set
            {
                base.canv.IsLocked = value;
            }
        }

        public TickStyle TickStyle
        {
            get
            {
                return base.canv.TickStyle;
            }
            set
            {
                base.canv.TickStyle = value;
            }
        }

        /// <summary>
        /// Zero is accepted; in the viewer trackbar a zero frequency falls back to Increment for
        /// tick spacing.
        /// </summary>
        public decimal TickFrequency
        {
            get
            {
                return base.canv.TickFrequency;
            }
            set
            {
                base.canv.TickFrequency = value;
            }
        }

        public bool ShowThumbLabel
        {
            get
            {
                return base.canv.ShowThumbLabel;
            }
            set
            {
                base.canv.ShowThumbLabel = value;
            }
        }

        public bool ShowTicksLabels
        {
            get
            {
                return base.canv.ShowTicksLabels;
            }
            set
            {
                base.canv.ShowTicksLabels = value;
            }
        }

        #region Internal Build Properties
        /// <summary>
        /// Non-empty only after FromXml converts a file with a scaleFactor above 1 while a settings
        /// variable is set; while it is non-empty, UpdateFromSettingsItems throws on every
        /// evaluation.
        /// </summary>
        [Obsolete("Provided for detecting inconsistences with old syntax (canvas' settings + scale factor from form).")]
        internal string ScaleFactorVariable
        {
            get
            {
#pragma warning disable CS0618 // Type or member is obsolete
                return base.canv._ScaleFactorVariable;
#pragma warning restore CS0618 // Type or member is obsolete
            }
            set
            {
#pragma warning disable CS0618 // Type or member is obsolete
                base.canv._ScaleFactorVariable = value;
#pragma warning restore CS0618 // Type or member is obsolete
            }
        }
        #endregion

        /// <summary>
        /// Name of a worksheet variable whose matrix or system definition supplies settings; when
        /// empty, only values from the dialog or the file apply.
        /// </summary>
        public string SettingsVariable = "";

        /// <summary>
        /// Rebuilt from scratch on every evaluation; inner keys are the normalized names produced
        /// by TryParseSettingsPair, such as "max" or "tickstyle".
        /// </summary>
        public SortedDictionary<string, Dictionary<string, object>> AvailableSettingsItems = new SortedDictionary<string, Dictionary<string, object>>(); //  key: Variable Name , value: pair.key - settings name, pair.value - resulting evaluated value

        /// <summary>
        /// New regions place their description on the left, which OnPaint also uses to offset the
        /// value label.
        /// </summary>
        public SliderRegion(SessionProfile sessionProfile)
          : base(sessionProfile)
        {
            this.DescriptionLocation = ElementPosition.Left;
            this.Init();
        }

        /// <summary>
        /// Copies the settings variable and the scale-factor name explicitly, then runs Init so the
        /// clone gets its own event handlers.
        /// </summary>
        public SliderRegion(SliderRegion region)
          : base(region)
        {
            this.SettingsVariable = region.SettingsVariable;
            this.ScaleFactorVariable = region.ScaleFactorVariable;
            this.Init();
        }

        public override RegionBase Clone()
        {
            return new SliderRegion(this);
        }

        /// <summary>
        /// Called by both constructors; it only attaches handlers and refreshes the label text.
        /// </summary>
        public void Init()
        {
            // Warning: Do not set any value here -- except events and routines -- because the Evaluation Process is done BEFORE the Tags reading
            this.UpdateValueLabelText(false);
            // Wheel and key steps end here once the timer expires without another step.
            this._MouseWheelTimer.Tick += this.UpdateOnMouseWheelStop;
            this.doubleClickTimer.Tick += (sender, e) => this.doubleClickTimer.Enabled = false;
            // Losing focus redraws the worksheet so that the value label painted outside the
            // slider disappears.
            this.FocusChanged += e =>
            {
                if (!this.Focused)
                    this.UpdateWorksheetCanvas();
            };
            // When an error appears while the value label is showing, the label is hidden and the
            // worksheet redrawn so it does not overlap the error.
            this.ErrorOccured += (region, exception, term, message) =>
            {
                if (!this.Focused || !this._CurrentValueLabel.Visible)
                    return;
                this._CurrentValueLabel.Visible = false;
                this.UpdateWorksheetCanvas();
            };
        }

        /// <summary>
        /// The order matters: flags are reset, the name is checked, settings lists are collected
        /// and applied, sizes are updated, and only then is the variable defined with the possibly
        /// adjusted Value.
        /// </summary>
        public override void OnEvaluation(Store store)
        {
            // init values
            UseInitialValue = false;
            // Clearing both flags before the settings are applied means removing an "init" or
            // "value" entry from the list stops their effect at the next evaluation.
            IsLocked = false;

            // check for undefined term "#"
            int idxNotFound = -1;
            // A zero-argument "#" operand stands for a name that has not been typed; the loop
            // records the first one, which is reported as a syntax error after settings are still
            // applied.
            for (int i = 0; i < Terms.Length; i++)
            {
                if (Terms[i].ArgsCount == 0 && Terms[i].Text == "#")
                {
                    idxNotFound = i;
                    break;
                }
            }

            // Settings lists must be collected before they are applied, because
            // UpdateFromSettingsItems looks up SettingsVariable only in what this call finds.
            GetPossibleSettingsItems(store); // Graber of "settings" definitions.

            UpdateFromSettingsItems(SettingsVariable); // Updates from "settings" definition

            // Settings can change orientation and limits, so the canvas is remeasured before the
            // variable is defined and painted.
            UpdateSizes();

            // The variable is defined only for a single operand that is neither a quoted string
            // nor starts with a digit; any other content gets an Unknown error with no term
            // highlighted.
            if (idxNotFound != -1)
                this.ShowError(new MathException(Errors.SyntaxError), Terms[idxNotFound]);
            else if (Terms.Length == 1 && Terms[0].Type == TermType.Operand && (!Terms[0].Text.StartsWith("\"") && !char.IsDigit(Terms[0].Text[0])))
                store.AddDefinition(Terms[0].Text, new Term[0], Entry.Create(new[]
                {
                    new Term(((double)Value).ToString("0.###############").Replace(GlobalProfile.DecimalSymbolSystem, GlobalProfile.DecimalSymbolStandard), TermType.Operand, 0)
                }));
            else
                this.ShowError(new MathException(Errors.Unknown), null);
            // The base evaluation runs last, after the definition is added to the store or the
            // error is shown.
            base.OnEvaluation(store);
        }

        public override void OnPaint(PaintEventOptions e)
        {
            // Both flags must reach the canvas before base.OnPaint draws it.
            base.canv.ThumbActive = this.ControlEvent != ControlEvents.None;
            base.canv.IsFocused = this.Focused;
            base.OnPaint(e);
            if (this.Focused && !this._IsViewerApplication)
            {
                // Draws a 6×6 gray marker centred on the bottom edge for horizontal sliders or on
                // the right edge for vertical ones; for a 200-pixel-wide canvas the marker starts
                // 98 pixels right of the clip origin.
                if (this.Orientation == Orientation.Horizontal)
                    e.Graphics.FillRectangle(SMath.Drawing.ColorBrushes.LightGray, e.ClipRectangle.X + base.canv.Size.Width / 2 - 2f, e.ClipRectangle.Y + base.canv.Size.Height - 4f, 6f, 6f); // indicador de movimento.
                else if (this.Orientation == Orientation.Vertical)
                    e.Graphics.FillRectangle(SMath.Drawing.ColorBrushes.LightGray, e.ClipRectangle.X + base.canv.Size.Width - 4f, e.ClipRectangle.Y + base.canv.Size.Height / 2 - 2f, 6f, 6f); // indicador de movimento.
            }
            // A black square at the top-right corner marks a region that is excluded from
            // evaluation.
            if (!this.Evaluable)
                e.Graphics.FillRectangle(SMath.Drawing.ColorBrushes.Black, e.ClipRectangle.Right - 4f, e.ClipRectangle.Y - 2f, 6f, 6f);
            // The value label is drawn only when the region is focused, the thumb label is off,
            // there is no error (ErrorId of -1) and the text is not empty.
            if (!this.Focused || this.ShowThumbLabel || (this.ErrorId != -1 || string.IsNullOrEmpty(this._CurrentValueLabel.Text)))
                return;
            this._CurrentValueLabel.Visible = true;
            // With the description on the left the label is raised by the description height plus
            // 6, otherwise by 4; a 20-pixel description places it 26 pixels above the region's
            // bottom edge.
            int labelOffset = this.ShowDescription && this.DescriptionLocation == ElementPosition.Left ? this.Description.Size.Height + 6 : 4;
            SMath.Drawing.GraphicsExtensions.DrawImage(e.Graphics, this._CurrentValueLabel.MakeImage(), e.ClipRectangle.Location.X - 2f, e.ClipRectangle.Location.Y + this.Size.Height - labelOffset);
        }

        /// <summary>
        /// Only presses in the selection cursor area act on the slider; a locked slider still
        /// counts the press for double-click detection.
        /// </summary>
        public override void OnMouseDown(MouseEventOptions e)
        {
            if (this.GetCursorType(e) == CursorType.Selection)
            {
                if (this.IsLocked)
                    this.ShowLock();
                else
                {
                    // Stored before the value jumps to the pointer, so OnMouseUp can tell whether
                    // anything changed.
                    this._MouseDownValue = this.Value;
                    this.ControlEvent |= ControlEvents.MouseDown;
                    // The value moves to the clicked position at once, not only when the pointer
                    // is dragged.
                    base.canv.UpdateValueOnMouseLocation(new Point((int)e.Location.X, (int)e.Location.Y));
                    this.UpdateValueLabelText(true);
                }
                // Double-click detection is limited to the canvas rectangle offset by one pixel
                // and happens only in the editor outside presentation mode.
                Rectangle rectangle = new Rectangle(new Point(1, 1), base.canv.Size);
                if (!this._IsViewerApplication && this.Parent.Status != DocumentStatus.Presentation && rectangle.Contains(new Point((int)e.Location.X, (int)e.Location.Y)))
                {
                    // The first press enables doubleClickTimer; a press arriving while it is still
                    // enabled disables it and opens the settings dialog.
                    if (!this.doubleClickTimer.Enabled)
                        this.doubleClickTimer.Enabled = true;
                    else
                    {
                        this.doubleClickTimer.Enabled = false;
                        this.SettingsDialog();
                    }
                }
            }
            // The base handler always runs, whether or not the press changed the value.
            base.OnMouseDown(e);
        }

        public override void OnMouseUp(MouseEventOptions e)
        {
            base.OnMouseUp(e);
            // Ignores releases that were not preceded by a slider press, such as presses outside
            // the selection area or on a locked slider.
            if ((this.ControlEvent & ControlEvents.MouseDown) != ControlEvents.MouseDown)
                return;
            // Clears only the MouseDown bit and keeps any wheel bits, whose own timer will clear
            // them.
            this.ControlEvent &= (ControlEvents.MouseWheelIncrease | ControlEvents.MouseWheelDecrease);
            if (this._MouseDownValue != this.Value)
                this.CallEvaluation();
            else
                this.Invalidate();
        }

        /// <summary>
        /// Dragging is tracked only while ControlEvent is exactly MouseDown, so a pending wheel
        /// step blocks dragging until its timer clears it.
        /// </summary>
        public override void OnMouseMove(MouseEventOptions e)
        {
            if (this.ControlEvent == ControlEvents.MouseDown)
            {
                // The coordinate across the track is pinned just inside the active area, so a
                // pointer that leaves the track sideways still maps to a value along it.
                if (base.canv.Orientation == Orientation.Vertical)
                    base.canv.UpdateValueOnMouseLocation(new Point((int)base.canv.TrackbarActiveArea.Left + 1, (int)e.Location.Y));
                else
                    base.canv.UpdateValueOnMouseLocation(new Point((int)e.Location.X, (int)base.canv.TrackbarActiveArea.Top + 1));
                this.UpdateValueLabelText(true);
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// The wheel is captured only by a focused slider; otherwise scrolling goes on to the base
        /// handler and the worksheet.
        /// </summary>
        public override bool OnMouseWheel(MouseEventOptions e, int delta)
        {
            if (this.Focused)
            {
                this.UpdateOnMouseWheel(delta);
                return true;
            }
            return base.OnMouseWheel(e, delta);
        }

        protected override void Resize()
        {
            base.Resize();
            // The value label is drawn outside the region's bounds, so the worksheet itself is
            // redrawn after a resize.
            this.UpdateWorksheetCanvas();
        }

        /// <summary>
        /// The '+' and '-' keys act as one wheel step up or down, sharing the same debounce and
        /// lock handling.
        /// </summary>
        public override void OnKeyPress(KeyPressEventOptions e)
        {
            base.OnKeyPress(e);
            // Keys typed into the description are left alone so '+' and '-' can be entered as
            // text.
            if (this.ShowDescription && this.Description.Focused)
                return;
            if (e.KeyChar == '-')
            {
                this.UpdateOnMouseWheel(-1);
                e.Handled = true;
            }
            if (e.KeyChar != '+')
                return;
            this.UpdateOnMouseWheel(1);
            e.Handled = true;
        }

        /// <summary>
        /// When the description is not being edited, only text that can be a single variable name
        /// reaches the base paste; for example "x1" passes while "2x", "a b" and "a+b" are refused.
        /// </summary>
        public override bool Paste(IClipboardManager clipboard)
        {
            if (!this.ShowDescription || !this.Description.Focused)
            {
                string text = (string)clipboard.GetData(DataFormats.UnicodeText);
                if (string.IsNullOrEmpty(text) || char.IsDigit(text[0]) || text.IndexOfAny(new[]
                {
                    '\r',
                    '\n',
                    '"',
                    '(',
                    ' ',
                    '+',
                    '-',
                    '*'
                }) != -1 || text.IndexOfAny(new[] { '/' }) != -1 || text.IndexOfAny(new[] { '!' }) != -1)
                    return false;
                // Text that fails to convert is not refused here; it falls through to the base
                // paste.
                try
                {
                    if (TermsConverter.ToTerms(text).Length > 1)
                        return false;
                }
                catch
                {
                }
            }
            return base.Paste(clipboard);
        }

        /// <summary>
        /// Settings and orientation are read first, the numeric limits are parsed with the
        /// invariant culture, and the lock flag is read last, after the value is known.
        /// </summary>
        public override void FromXml(StorageReader storage, FileParsingContext parsingContext)
        {
            // Read the settings var name from new versions
            this.SettingsVariable = storage.Properties.GetString("settings");
            this.Orientation = (Orientation)Enum.Parse(typeof(Orientation), storage.Properties.GetString("orientation"));
            // A missing "decimalPlaces" keeps the current canvas value.
            this.DecimalPlaces = storage.Properties.GetInt32("decimalPlaces", this.DecimalPlaces);

            this.MaxValue = decimal.Parse(storage.Properties.GetString("maxValue"), CultureInfo.InvariantCulture);
            this.MinValue = decimal.Parse(storage.Properties.GetString("minValue"), CultureInfo.InvariantCulture);
            // "initialValue" is optional because ToXml writes it only while a settings list
            // supplies one.
            if (storage.Properties.ContainsKey("initialValue"))
                this.InitialValue = decimal.Parse(storage.Properties.GetString("initialValue"), CultureInfo.InvariantCulture);
            this.Value = decimal.Parse(storage.Properties.GetString("value"), CultureInfo.InvariantCulture);
            this.ShowThumbLabel = storage.Properties.GetBoolean("valueLabel", this.ShowThumbLabel);
            this.Increment = decimal.Parse(storage.Properties.GetString("increment"), CultureInfo.InvariantCulture);

            this.TickStyle = (TickStyle)Enum.Parse(typeof(TickStyle), storage.Properties.GetString("tickStyle"));
            this.TickFrequency = decimal.Parse(storage.Properties.GetString("tickFrequency"), CultureInfo.InvariantCulture);
            this.ShowTicksLabels = storage.Properties.GetBoolean("ticksLabels", this.ShowTicksLabels);

            // Refreshing older scalefactor settings to the new way
            if (storage.Properties.ContainsKey("scaleFactor"))
            {
                int scaleFactor = storage.Properties.GetInt32("scaleFactor");
                // Divides every stored number by the factor and derives DecimalPlaces from the
                // longest fractional part; with a factor of 100, an increment of 1 becomes 0.01,
                // whose "01" gives two places, while a maximum of 500 becomes 5 and gives none.
                if (scaleFactor > 1) // If 1, will cause no change to anthing, if < 1 the correction applies positive power, resulting in even higher values - Shortcircuting to save processing.
                {
                    // Refresh all the decimal values available before defining new precision
                    this.MaxValue /= scaleFactor;
                    // TrimEnd removes trailing zeros first, so "5.00" becomes "5." and counts as
                    // zero places.
                    int lenMax = this.MaxValue.ToString(CultureInfo.InvariantCulture).Contains(".") ? this.MaxValue.ToString(CultureInfo.InvariantCulture).TrimEnd('0').Split('.')[1].Length : 0;
                    this.MinValue /= scaleFactor;
                    int lenMin = this.MinValue.ToString(CultureInfo.InvariantCulture).Contains(".") ? this.MinValue.ToString(CultureInfo.InvariantCulture).TrimEnd('0').Split('.')[1].Length : 0;
                    this.Value /= scaleFactor;
                    int lenVal = this.Value.ToString(CultureInfo.InvariantCulture).Contains(".") ? this.Value.ToString(CultureInfo.InvariantCulture).TrimEnd('0').Split('.')[1].Length : 0;
                    this.Increment /= scaleFactor;
                    int lenInc = this.Increment.ToString(CultureInfo.InvariantCulture).Contains(".") ? this.Increment.ToString(CultureInfo.InvariantCulture).TrimEnd('0').Split('.')[1].Length : 0;
                    this.TickFrequency /= scaleFactor;
                    int lenFreq = this.TickFrequency.ToString(CultureInfo.InvariantCulture).Contains(".") ? this.TickFrequency.ToString(CultureInfo.InvariantCulture).TrimEnd('0').Split('.')[1].Length : 0;
                    // Modifies decimal places -- it makes the slider appear the exact same as one saved with new versions
                    this.DecimalPlaces = Math.Min(15, Math.Max(0, Math.Max(lenMax, Math.Max(lenMin, Math.Max(lenVal, Math.Max(lenInc, lenFreq))))));
                    // Set the ScaleFactor internal var to hold the SettingsVariable string, after read everthing
                    if (!string.IsNullOrEmpty(this.SettingsVariable))
                        this.ScaleFactorVariable = this.SettingsVariable;
                }
            }

            // Recalculate the size and the location of the Trackbar
            base.canv.Size = new Size(Size.Width - 10, Size.Height - 8);
            // The canvas is made 10 by 8 pixels smaller than the region just before this, then its
            // list of values and its sizes are rebuilt from the limits loaded above.
            base.canv.UpdateValuesList();
            base.canv.UpdateSizes(true);
            this.UpdateValueLabelText(); // Update thumblabel with information -- since its change is not anymore triggered by OnMouseMove event
            // Read only after Value has been set, since the value setter runs before the lock is
            // restored.
            this.IsLocked = storage.Properties.GetBoolean("locked", this.IsLocked);
            // The base class reads its own properties after the slider settings are in place.
            base.FromXml(storage, parsingContext);
        }

        /// <summary>
        /// Numbers are written with the invariant culture so FromXml parses them the same way under
        /// any system locale.
        /// </summary>
        public override void ToXml(StorageWriter storage, FileParsingContext parsingContext)
        {
            storage.Properties.SetString("settings", SettingsVariable);
            storage.Properties.SetString("orientation", this.Orientation.ToString());
            storage.Properties.SetString("maxValue", this.MaxValue.ToString(CultureInfo.InvariantCulture));
            storage.Properties.SetString("minValue", this.MinValue.ToString(CultureInfo.InvariantCulture));
            // The initial value is saved only when a settings list supplied one, matching the
            // optional read in FromXml.
            if (UseInitialValue)
                storage.Properties.SetString("initialValue", this.InitialValue.ToString(CultureInfo.InvariantCulture));
            storage.Properties.SetString("value", this.Value.ToString(CultureInfo.InvariantCulture));
            storage.Properties.SetBoolean("valueLabel", ShowThumbLabel);
            storage.Properties.SetString("increment", this.Increment.ToString(CultureInfo.InvariantCulture));
            // No scale factor is ever written, so a file converted on load is saved in the newer
            // form.
            storage.Properties.SetString("decimalPlaces", this.DecimalPlaces.ToString(CultureInfo.InvariantCulture));
            storage.Properties.SetString("tickStyle", this.TickStyle.ToString());
            storage.Properties.SetString("tickFrequency", this.TickFrequency.ToString(CultureInfo.InvariantCulture));
            storage.Properties.SetBoolean("ticksLabels", this.ShowTicksLabels);
            if (IsLocked)
                storage.Properties.SetBoolean("locked", IsLocked); // Writes into file only if it's "true".
            base.ToXml(storage, parsingContext);
        }

        /// <summary>
        /// Undo and redo go through a slider-specific history step built from this region.
        /// </summary>
        public override HistoryStepBase GetHistoryStep()
        {
            return new SliderHistoryStep(this);
        }

        /// <summary>
        /// One keyboard or wheel step: it is ignored during a drag, moves by Increment, clamps to
        /// the limits and restarts the debounce timer instead of evaluating at once.
        /// </summary>
        public void UpdateOnMouseWheel(int wheelDelta)
        {
            if (this.IsLocked)
            {
                this.ShowLock();
            }
            else
            {
                if ((this.ControlEvent & ControlEvents.MouseDown) == ControlEvents.MouseDown)
                    return;
                // Stopping before the change and starting again at the end gives every step the
                // full 500 ms delay.
                this._MouseWheelTimer.Stop();
                if (wheelDelta > 0)
                {
                    this.ControlEvent |= ControlEvents.MouseWheelIncrease;
                    this.ControlEvent &= (ControlEvents.MouseDown | ControlEvents.MouseWheelIncrease);
                    this.Value += this.Increment;
                }
                else
                {
                    this.ControlEvent |= ControlEvents.MouseWheelDecrease;
                    this.ControlEvent &= (ControlEvents.MouseDown | ControlEvents.MouseWheelDecrease);
                    // When the value sits at a maximum that is not a multiple of Increment, the
                    // first step down snaps to the multiple below it; with a maximum of 10 and an
                    // increment of 3, 10 % 3 is 1, so the value becomes 9 and not 7.
                    if (this.Value == this.MaxValue && this.Value % this.Increment != 0)
                        this.Value -= this.Value % this.Increment;
                    else
                        this.Value -= this.Increment;
                }
                // The increase branch does not check the limits itself, so both bounds are
                // enforced here.
                if (this.Value > this.MaxValue)
                    this.Value = this.MaxValue;
                if (this.Value < this.MinValue)
                    this.Value = this.MinValue;
                this.UpdateValueLabelText(true);
                this.Invalidate();
                this._MouseWheelTimer.Start();
            }
        }

        /// <summary>
        /// Clears every interaction flag at once, including a pending wheel direction.
        /// </summary>
        public void ResetButtonAttributes()
        {
            this.ControlEvent = ControlEvents.None;
        }

        /// <summary>
        /// Recalculates only when the region is evaluable and automatic recalculation is on,
        /// otherwise it only repaints; a history step is recorded in both cases.
        /// </summary>
        public void CallEvaluation()
        {
            if (this.Evaluable && GlobalProfile.IsAutoReCalc)
                this.RequestEvaluation(true);
            else
                this.Invalidate();
            this.CreateHistoryStep("evaluation");
        }

        /// <summary>
        /// The canvas is measured first so that PrePainter and the repaint use the new sizes.
        /// </summary>
        public void UpdateSizes()
        {
            base.canv.UpdateSizes(true);
            this.PrePainter();
            this.Invalidate();
        }

        /// <summary>
        /// Starts the canvas lock timer and repaints only the canvas to show the lock indicator.
        /// </summary>
        public void ShowLock()
        {
            base.canv._LockTimer.Start();
            base.canv.Invalidate();
        }

        /// <summary>
        /// Returns true when the expression, with its outer brackets stripped, is a two-argument
        /// "≡" whose left side ends in a quoted string operand.
        /// </summary>
        private bool IsValidSettingScheme(Term[] arg)
        {
            int operatorIndex = this.DigTheBrackets(arg);
            if (arg[operatorIndex].ArgsCount == 2 && arg[operatorIndex].Type == TermType.Operator && arg[operatorIndex].Text == "≡")
            {
                Term[][] sides = Expression.Split(arg, operatorIndex);
                Term term = sides[0][sides[0].Length - 1];
                if (term.ArgsCount == 0 && term.Type == TermType.Operand && (term.Text.StartsWith("\"") && term.Text.EndsWith("\"")))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the store from the last definition to the first, so the latest definition of a
        /// name wins and earlier definitions of that name are skipped through visitedNames.
        /// </summary>
        private void GetPossibleSettingsItems(Store store)
        {
            this.AvailableSettingsItems = new SortedDictionary<string, Dictionary<string, object>>();
            List<string> visitedNames = new List<string>();
            for (int storeIndex = store.Count - 1; storeIndex > -1; --storeIndex)
            {
                // Entries with no result or an empty result are skipped without being marked as
                // visited.
                if (store[storeIndex].Result != null && store[storeIndex].Result.Items.Length != 0 && !visitedNames.Contains(store[storeIndex].Name))
                {
                    bool isFunction = store[storeIndex].Result.Type == TermType.Function;
                    bool isMatrix = isFunction && store[storeIndex].Result.Text == Functions.Mat;
                    bool isSystem = isFunction && store[storeIndex].Result.Text == Functions.Sys;
                    // Only matrix and system results can act as settings lists.
                    if (isMatrix || isSystem)
                    {
                        Dictionary<string, object> dictionary = new Dictionary<string, object>();
                        // The last two arguments are not treated as settings; a list of three
                        // pairs has ArgsCount 5, so items 0 to 2 are parsed.
                        for (int itemIndex = 0; itemIndex < store[storeIndex].Result.ArgsCount - 2; ++itemIndex)
                        {
                            var parsedPair = TryParseSettingsPair(store[storeIndex].Result.Items[itemIndex].ToTermsList().ToArray(), store);
                            if (parsedPair.Value != null)
                                dictionary[parsedPair.Key] = parsedPair.Value;
                        }
                        // The list is kept only if every item produced a distinct key; a failed
                        // item, or two aliases such as "max" and "maximum" that collapse into one
                        // key, shrinks the count and rejects the whole list.
                        if (dictionary.Count == store[storeIndex].Result.ArgsCount - 2)
                            this.AvailableSettingsItems[store[storeIndex].Name] = dictionary;
                    }
                    // Names are marked as visited even when their result is not a list, so a later
                    // plain redefinition hides an earlier settings list of the same name.
                    visitedNames.Add(store[storeIndex].Name);
                }
            }
        }

        /// <summary>
        /// Parses one quoted-name "≡" expression pair; any failure leaves the default pair with a
        /// null Value, which the caller counts as a rejection.
        /// </summary>
        private KeyValuePair<string, object> TryParseSettingsPair(Term[] terms, Store store)
        {
            KeyValuePair<string, object> result = new KeyValuePair<string, object>();
            int operatorIndex = this.DigTheBrackets(terms);
            if (terms[operatorIndex].ArgsCount == 2 && terms[operatorIndex].Type == TermType.Operator && terms[operatorIndex].Text == "≡")
            {
                Term[][] sides = Expression.Split(terms, operatorIndex);
                int nameIndex = this.DigTheBrackets(sides[0]);
                if (sides[0][nameIndex].ArgsCount == 0 && sides[0][nameIndex].Type == TermType.Operand && (sides[0][nameIndex].Text.StartsWith("\"") && sides[0][nameIndex].Text.EndsWith("\"")))
                {
                    // Names are compared after removing quotes and spaces and lowering case, so
                    // "Max Value" becomes "maxvalue" and is stored under "max".
                    string settingName = sides[0][nameIndex].Text.Trim('"').ToLowerInvariant().Replace(" ", "");
                    try
                    {
                        // The right side is evaluated numerically against the same store; an
                        // evaluation, cast or enum-parse failure is swallowed and leaves the
                        // default result.
                        TNumber evaluated = Computation.NumericCalculation(Entry.Create(sides[1]), store);
                        switch (settingName)
                        {
                            case "increment":
                                result = new KeyValuePair<string, object>("increment", Convert.ToDecimal(evaluated.obj.ToDouble()));
                                break;
                            case "initialvalue":
                                result = new KeyValuePair<string, object>("init", Convert.ToDecimal(evaluated.obj.ToDouble()));
                                break;
                            case "max":
                            case "maximum":
                            case "maxvalue":
                            case "maximumvalue":
                                result = new KeyValuePair<string, object>("max", Convert.ToDecimal(evaluated.obj.ToDouble()));
                                break;
                            case "min":
                            case "minimum":
                            case "minvalue":
                            case "minimumvalue":
                                result = new KeyValuePair<string, object>("min", Convert.ToDecimal(evaluated.obj.ToDouble()));
                                break;
                            case "orientation":
                                // The orientation is read from the result's text with quotes and
                                // spaces removed and parsed without regard to case, for example
                                // "horizontal".
                                string orientationText = ((TDouble)evaluated.obj).Text.Trim('"').Replace(" ", "");
                                result = new KeyValuePair<string, object>("orientation", (Orientation)Enum.Parse(typeof(Orientation), orientationText, true));
                                break;
                            case "scale":
                            case "scalefactor":
                                // A scale entry yields a non-null placeholder so the list is
                                // accepted here and then rejected with an explanatory exception in
                                // UpdateFromSettingsItems.
                                result = new KeyValuePair<string, object>("scale", 0);
                                break;
                            case "tickfrequency":
                                result = new KeyValuePair<string, object>("tickfrequency", Convert.ToDecimal(evaluated.obj.ToDouble()));
                                break;
                            case "tickposition":
                                // Slashes are also removed, so "Top/Left" becomes "TopLeft" and
                                // parses as TickStyle.TopLeft.
                                string tickStyleText = ((TDouble)evaluated.obj).Text.Trim('"').Replace(" ", "").Replace("/", "");
                                result = new KeyValuePair<string, object>("tickstyle", (TickStyle)Enum.Parse(typeof(TickStyle), tickStyleText, true));
                                break;
                            case "value":
                                result = new KeyValuePair<string, object>("value", Convert.ToDecimal(evaluated.obj.ToDouble()));
                                break;
                            // Unrecognized names leave the default result, which causes the whole
                            // list to be rejected.
                            default:
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Starts from the current canvas values, overrides them with the list's entries, checks
        /// the result and only then assigns the canvas properties; an exception here leaves the
        /// limits, orientation and ticks unchanged.
        /// </summary>
        private void UpdateFromSettingsItems(string varName)
        {
            // When no variable is named or no valid list was found, only the viewer layout is
            // refreshed.
            if (!string.IsNullOrEmpty(varName) && this.AvailableSettingsItems.ContainsKey(varName))
            {
                decimal increment = this.Increment;
                decimal initialValue = 0;
                decimal maxValue = this.MaxValue;
                decimal minValue = this.MinValue;
                Orientation orientation = this.Orientation;
                decimal tickFrequency = this.TickFrequency;
                TickStyle tickStyle = this.TickStyle;
                decimal lockedValue = 0;
                foreach (KeyValuePair<string, object> keyValuePair in this.AvailableSettingsItems[varName])
                {
                    switch (keyValuePair.Key)
                    {
                        case "increment":
                            increment = (decimal)keyValuePair.Value;
                            break;
                        case "init":
                            // UseInitialValue and IsLocked are set while the list is read, so they
                            // stay set even if a later check throws.
                            this.UseInitialValue = true;
                            initialValue = (decimal)keyValuePair.Value;
                            break;
                        case "max":
                            maxValue = (decimal)keyValuePair.Value;
                            break;
                        case "min":
                            minValue = (decimal)keyValuePair.Value;
                            break;
                        case "orientation":
                            orientation = (Orientation)keyValuePair.Value;
                            break;
                        case "scale":
                            throw new Exception("Scale factor is obsolete, please update canvas' settings using directly the expected values");
                        case "tickfrequency":
                            tickFrequency = (decimal)keyValuePair.Value;
                            break;
                        case "tickstyle":
                            tickStyle = (TickStyle)keyValuePair.Value;
                            break;
                        case "value":
                            this.IsLocked = true;
                            lockedValue = (decimal)keyValuePair.Value;
                            break;
                        default:
                            throw new Exception(string.Format("Unable to parse the key: {0}", keyValuePair.Key));
                    }
                }
                // Any scale-factor name left from an old file blocks the list until the variable
                // is renamed.
                if (!string.IsNullOrEmpty(this.ScaleFactorVariable))
                    throw new Exception("Scale factor is obsolete, please change canvas' variable name and use directly the expected values");
                if (maxValue <= minValue)
                    throw new Exception("Maximum value must be greater than the minimum value");
                // The 1e-15 floor matches the 15-place cap on DecimalPlaces and prevents division
                // by zero in the snapping below.
                if (increment < 0.000000000000001m)
                    throw new Exception("Increment value must be greater than or equal to 1e-15");
                if (tickFrequency < 0)
                    throw new Exception("Tick frequency cannot be negative");
                this.Increment = increment;
                this.MaxValue = maxValue;
                this.MinValue = minValue;
                this.Orientation = orientation;
                this.TickFrequency = tickFrequency;
                this.TickStyle = tickStyle;
                // A locked value is snapped to the grid from MinValue, and midpoints round to
                // even; with a minimum of 0, an increment of 0.5 and a locked value of 1.3, 2.6
                // rounds to 3 and the value becomes 1.5.
                if (this.IsLocked)
                    this.Value = this.MinValue + Math.Round((lockedValue - this.MinValue) / this.Increment, 0) * this.Increment;
                else if (this.UseInitialValue && initialValue != this.InitialValue)
                {
                    this.InitialValue = initialValue;
                    this.Value = this.MinValue + Math.Round((initialValue - this.MinValue) / this.Increment, 0) * this.Increment;
                }
                // Snapping can land past either limit, for example when the range is not a
                // multiple of Increment, so the value is clamped afterward.
                if (this.Value > this.MaxValue)
                    this.Value = this.MaxValue;
                if (this.Value < this.MinValue)
                    this.Value = this.MinValue;
                // The canvas list of values is rebuilt only after all limits and the value are
                // final.
                base.canv.UpdateValuesList();
            }
            // Runs whether or not a list was applied, so the viewer label follows renames.
            this.UpdateLayout();
        }

        /// <summary>
        /// Treats the last term as the root of the expression and steps back over single-argument
        /// bracket terms; for the terms a, b, ≡, bracket it returns the index of ≡.
        /// </summary>
        private int DigTheBrackets(Term[] terms)
        {
            int index = terms.Length - 1;
            for (; terms[index].ArgsCount == 1 && terms[index].Type == TermType.Bracket; --index)
                ;
            return index;
        }

        /// <summary>
        /// Formats with the "N" specifier and DecimalPlaces under the current culture, so 1234.5
        /// with two places shows its group separators and two decimals, then lets the canvas size
        /// its thumb label to the text.
        /// </summary>
        private void UpdateValueLabelText(bool updateWorksheetCanvas = false)
        {
            this._CurrentValueLabel.Text = string.Format("{0:N" + this.DecimalPlaces.ToString() + "}", this.Value);
            base.canv.CalculateThumbLabelSize(this._CurrentValueLabel.Text);

            // Calls for Worksheet Redesigning (only if requested)
            if (updateWorksheetCanvas) { this.UpdateWorksheetCanvas(); }
        }

        /// <summary>
        /// Only a label drawn outside the region requires redrawing the whole worksheet, so nothing
        /// happens in the viewer or while the thumb label is shown.
        /// </summary>
        private void UpdateWorksheetCanvas()
        {
            if (this._IsViewerApplication)
                return;
            if (this.Parent != null && !this.ShowThumbLabel && !string.IsNullOrEmpty(this._CurrentValueLabel.Text))
                this.Parent.Invalidate();
        }

        // Settings via Dialog: showing the settings form
        public void SettingsDialog()
        {
            // FormSettings edits this region directly; on any result other than OK, every setting
            // is restored from RegionBackup, otherwise a "Settings" history step is recorded.
            FormSettings formSettings = new FormSettings(this);
            formSettings.StartPosition = FormStartPosition.CenterParent;
            if (formSettings.ShowDialog() == DialogResult.OK)
                base.CreateHistoryStep("Settings");
            else
            {
                this.ScaleFactorVariable = formSettings.RegionBackup.ScaleFactorVariable;
                this.SettingsVariable = formSettings.RegionBackup.SettingsVariable;
                this.Orientation = formSettings.RegionBackup.Orientation;
                this.TickStyle = formSettings.RegionBackup.TickStyle;
                this.CanvSize = formSettings.RegionBackup.CanvSize;
                this.DecimalPlaces = formSettings.RegionBackup.DecimalPlaces;
                this.MaxValue = formSettings.RegionBackup.MaxValue;
                this.MinValue = formSettings.RegionBackup.MinValue;
                this.Value = formSettings.RegionBackup.Value;
                this.Increment = formSettings.RegionBackup.Increment;
                this.TickFrequency = formSettings.RegionBackup.TickFrequency;
                this.IsLocked = formSettings.RegionBackup.IsLocked;
            }
            formSettings.Dispose();
            // Whatever the dialog result, the flags are cleared, the label is redrawn and an
            // evaluation is requested so the variable matches the current settings.
            this.ControlEvent = ControlEvents.None;
            this.UpdateValueLabelText(); // Update thumblabel with information -- since its change is not anymore triggered by OnMouseMove event
            this.UpdateWorksheetCanvas(); // this calls a redesigning due to label size alteration
            this.CallEvaluation();
        }

        /// <summary>
        /// Runs when the wheel debounce expires; it clears both wheel bits while keeping MouseDown,
        /// then evaluates.
        /// </summary>
        public void UpdateOnMouseWheelStop(object sender, EventArgs e)
        {
            this.ControlEvent &= (ControlEvents.MouseDown | ControlEvents.MouseWheelIncrease);
            this.ControlEvent &= (ControlEvents.MouseDown | ControlEvents.MouseWheelDecrease);
            this._MouseWheelTimer.Stop();
            // The evaluation is wrapped in a history transaction; Parent must already be set when
            // this handler runs.
            using (this.Parent.History.CreateTransaction(false))
                this.CallEvaluation();
        }

        /// <summary>
        /// Only in the viewer, refreshes the value text and shows the description text when there
        /// is one, otherwise the variable name.
        /// </summary>
        public void UpdateLayout()
        {
            if (!this._IsViewerApplication)
                return;
            this.UpdateValueLabelText(true);
            if (this.ShowDescription && !string.IsNullOrEmpty(this.DescriptionText))
                this.lblDescription.Text = this.DescriptionText;
            else
                this.lblDescription.Text = this.Terms[0].Text;
        }

        /// <summary>
        /// Builds the viewer's trackbar and label only for an evaluable region without an error;
        /// otherwise it returns false and turns off ordinal display.
        /// </summary>
        public bool CreateControlContent(Control control, ref bool showOrdinal)
        {
            this._IsViewerApplication = true;
            if (this.Evaluable && string.IsNullOrEmpty(this.ErrorText))
            {
                this.trackBar.Location = new Point(control.Width / 2 - 2, 0);
                this.trackBar.Maximum = 200;
                this.trackBar.Minimum = 0;
                // Decimals are mapped onto 0..200; with a minimum of 0, a maximum of 10 and a
                // value of 2.5, the trackbar position is 50.
                this.trackBar.Value = (int)Math.Round((Value - MinValue) / (MaxValue - MinValue) * 200);
                // An increment of 0.5 over a range of 10 gives a trackbar step of 10; steps and
                // tick spacing are at least 1 even for very fine increments.
                this.trackBar.Increment = Math.Max(1, (int)Math.Round(Increment / (MaxValue - MinValue) * 200));
                // Small and large changes are zero, so only the Increment of TrackBarEx moves the
                // thumb.
                this.trackBar.SmallChange = 0;
                this.trackBar.LargeChange = 0;
                this.trackBar.TickStyle = this.TickStyle;
                decimal tickSpan = TickFrequency == 0 ? Increment : TickFrequency;
                this.trackBar.TickFrequency = Math.Max(1, (int)Math.Round(tickSpan / (MaxValue - MinValue) * 200));
                this.trackBar.AutoSize = false;
                int trackHeight = this.trackBar.Height;
                // The fixed height shrinks by 8 for each side without ticks: by 8 for one-sided
                // ticks and by 16 for none.
                if (this.TickStyle != TickStyle.Both)
                {
                    trackHeight = trackHeight - 8;
                    if (this.TickStyle == TickStyle.None)
                        trackHeight = trackHeight - 8;
                }
                this.trackBar.Size = new Size(control.Width / 2 + 10, trackHeight);
                // Each call adds another pair of handlers to these shared controls.
                this.trackBar.ValueChanged += (sender, e) =>
                {
                    this.trackBarTimer.Stop();
                    this.trackBarTimer.Start();
                };
                this.trackBarTimer.Tick += (sender, e) =>
                {
                    this.trackBarTimer.Stop();
                    // The top position maps straight to MaxValue, because snapping could fall
                    // short of it; with a range of 0 to 10 and an increment of 3, position 200
                    // would snap to 9.
                    if (this.trackBar.Value == 200)
                    {
                        this.Value = this.MaxValue;
                    }
                    else
                    {
                        // Converts the position back and snaps it to the increment grid from
                        // MinValue; position 50 with a range of 10 and an increment of 0.5 gives
                        // 2.5 / 0.5 = 5 steps, so the value is 2.5.
                        var desiredValue = MinValue + Math.Round(trackBar.Value * (MaxValue - MinValue) / 200 / Increment) * Increment;
                        this.Value = Math.Max(this.MinValue, Math.Min(desiredValue, this.MaxValue));
                    }

                    // The tooltip shows the snapped decimal, not the raw trackbar position.
                    toolTip.SetToolTip(trackBar, string.Format("{0}", Value));

                    using (this.Parent.History.CreateTransaction(false))
                        this.RequestEvaluation(true);
                };
                // The host control takes the trackbar's height, and the description fills the left
                // half beside it.
                control.Size = new Size(control.Width, this.trackBar.Height);
                this.lblDescription.AutoEllipsis = true;
                this.lblDescription.TextAlign = ContentAlignment.MiddleLeft;
                this.lblDescription.Text = this.Terms[0].Text;
                this.lblDescription.Size = new Size(control.Width / 2 - 3, control.Height);
                this.lblDescription.Location = new Point(0, -1);
                this.UpdateLayout();
                control.Controls.Add(this.lblDescription);
                control.Controls.Add(this.trackBar);
                return true;
            }
            showOrdinal = false;
            return false;
        }

        /// <summary>
        /// Combinable flags for the interaction state; the two wheel bits record the last step
        /// direction until the wheel timer clears them.
        /// </summary>
        [Flags]
        public enum ControlEvents
        {
            None = 0x0,
            MouseDown = 0x1,
            MouseWheelIncrease = 0x2,
            MouseWheelDecrease = 0x4,
        }
    }
}
