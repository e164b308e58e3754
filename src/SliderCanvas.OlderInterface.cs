/*
 * Draws and lays out a slider control inside a region and turns mouse positions into snapped
 * values. UpdateValuesList formats the label texts. UpdateSizes then measures those texts, derives
 * the track margins and minimum size, and calls Resize, which fixes the track length. OnPaint and
 * UpdateValueOnMouseLocation only read these cached sizes, margins and length, so they stay stale
 * after a setting changes until the two methods run again. Painting branches to a horizontal or a
 * vertical routine, or shows a red panel when the range is empty. A timer keeps a lock overlay
 * visible for one interval after it is started.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using SMath.Control;
using SMath.Manager;
using SMath.Math;

namespace SliderRegion
{   
    /// <summary>
    /// Value, MinValue, MaxValue and Increment are plain auto-properties with no checks. Within
    /// this class, the range rules in their summaries are kept by the snapping in
    /// UpdateValueOnMouseLocation and by OnPaint, which skips the slider drawing when MaxValue
    /// &lt;= MinValue.
    /// </summary>
    public class SliderCanvas : RegionEvaluable
    {
#region    Private Variables

        /// <summary>
        /// The dark frame is inset 6 pixels from the edge, and the white background starts at
        /// _PaddingLongitudinal (7 = 6 + 1), which leaves a one-pixel frame line.
        /// </summary>
        private const int _FrameMargin = 6;
        private const int _FrameBorder = 1;
        private const int _PaddingLongitudinal = 7;
        private const int _PaddingTransversal = 3;
        private const int _ThumbPadding = 1;

        private const int _TickSpace = 10;
        /// <summary>
        /// At the minimum region size Resize yields exactly this track length, because UpdateSizes
        /// adds it between the same margins that Resize later subtracts.
        /// </summary>
        private const int _MinTrackbarLength = 101;
        /// <summary>
        /// These are derived paddings: 14 pixels per axis around the active area, 28 pixels of
        /// empty length along the track and 20 pixels across it.
        /// </summary>
        private const int _GlobalFrameSize = 2*_PaddingLongitudinal;
        private const int _GlobalEmptyLongitudinal = 2*_GlobalFrameSize;
        private const int _GlobalEmptyTransversal = 2*(_PaddingLongitudinal + _PaddingTransversal);
        /// <summary>
        /// ThumbActive selects the highlighted thumb image. IsFocused and IsLocked, together with a
        /// running _LockTimer, show the lock overlay in OnPaint.
        /// </summary>
        public bool ThumbActive = false;
        public bool IsFocused = false;
        public bool IsLocked = false;
        /// <summary>
        /// These hold the minimum region size and the track length in pixels; UpdateSizes and
        /// Resize write them, and painting and hit testing read them.
        /// </summary>
        private int _MinWidth;
        private int _MinHeight;
        private int _TrackbarLength;

        /// <summary>
        /// UpdateSizes writes these margins. Start and end run along the track, and in vertical
        /// mode start is the bottom end and end is the top. Left and right run across the track,
        /// and the left margin pushes the track away from top or left ticks and labels.
        /// </summary>
        private int _TrackbarStartMargin; 
        private int _TrackbarEndMargin;
        private int _TrackbarLeftMargin;
        private int _TrackbarRightMargin;

#endregion

#region    Public Properties

        /// <summary>
        ///     Gets or sets the <see cref="Decimal"/> representing the current value of the <see cref="SliderCanvas"/>.
        ///     <para>This value must be greater or equal to <see cref="MinValue"/>, and lass or equal to <see cref="MaxValue"/>.</para>
        /// </summary> 
        public decimal Value { get; set; }

        /// <summary>
        ///     Gets or sets the <see cref="Decimal"/> representing the maximum value of the <see cref="SliderCanvas"/>.
        /// </summary>
        public decimal MaxValue { get; set; }

        /// <summary>
        ///     Gets or sets the <see cref="Decimal"/> representing the minimum value of the <see cref="SliderCanvas"/>.
        /// </summary>
        public decimal MinValue { get; set; }

        /// <summary>
        ///     Gets or sets the <see cref="Decimal"/> representing the initial value of the <see cref="SliderCanvas"/>.  
        ///     <para>This value is set when the <see cref="SliderCanvas"/> page is loaded.</para> 
        /// </summary> 
        public decimal InitialValue { get; set; }
       
        /// <summary>
        ///     Gets or sets the <see cref="Decimal"/> representing the increment the <see cref="SliderCanvas"/> should increment the <see cref="Value"/> with when dragged.
        ///     <para>This value must be positive, and the sum of <see cref="MinValue"/> and <see cref="Increment"/> must be less or equal than <see cref="MaxValue"/>.</para>
        ///         <para>This value does not influence the rendering of the control.</para>
        ///     </summary> 
        public decimal Increment { get; set; }

        /// <summary>
        ///     Gets or sets the <see cref="Decimal"/> representing the frequency of the ticks on the <see cref="SliderCanvas"/>.
        ///     <para>This value must be positive, and the sum of <see cref="MinValue"/> and <see cref="TickFrequency"/> must be less or equal than <see cref="MaxValue"/>.</para>
        ///         <para>This value does not influence the rendering of the control if the value of the <see cref="TickStyle"/> property is set to <see cref="System.Windows.Forms.TickStyle.None"/>.</para>
        /// </summary>
        public decimal TickFrequency { get; set; }

        /// <summary>
        ///     Gets or sets the <see cref="Int32"/> representing the decimals the <see cref="Value"/> of the <see cref="SliderCanvas"/> is formatted.
        /// </summary>
        public int DecimalPlaces { get; set; }

#endregion

#region    Public Designer's properties
        /// <summary>
        ///     Gets or sets the value indicating whether the <see cref="SliderCanvas"/> is arranged horizontally or vertically.
        ///     <para>This property can take one fo the <see cref="Orientation"/> enumeration's values.</para>
        /// </summary>
        public Orientation Orientation { get; set; }

        /// <summary>
        ///     Gets or sets the value indicating where the ticks should appear on the <see cref="SliderCanvas"/>.
        ///     <para>This property can take one fo the <see cref="TickStyle"/> enumeration's values.</para>
        /// </summary>
        public TickStyle TickStyle { get; set; }

        /// <summary>
        ///     Gets or sets the value of the <see cref="SliderCanvas"/>'s area in which the trackbar and the scale are plotted. 
        ///     </summary>
        public RectangleF TrackbarActiveArea { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the <see cref="SliderCanvas"/> should display a label containing the <see cref="Value"/> next to the thumb.
        /// </summary>
        public bool ShowThumbLabel { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the <see cref="SliderCanvas"/> should display minimum and maximum values next to the scale.
        /// </summary>
        public bool ShowTicksLabels { get; set; }

#endregion

#region    Private Designer's properties
        /// <summary>
        /// Monospaced fonts are used: 8 pt for the end labels and bold 9 pt for the thumb label.
        /// The label size measurements use these same fonts.
        /// </summary>
        private readonly Font _TicksLabelFont = new Font(FontFamily.GenericMonospace, 8f);
        private readonly Font _ThumbLabelFont = new Font(FontFamily.GenericMonospace, 9f, FontStyle.Bold);
        private StringFormat _LabelFormatCenter = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        private StringFormat _LabelFormatLeft = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
        private StringFormat _LabelFormatRight = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
        /// <summary>
        /// The invariant number format with the session's decimal symbol; when that symbol is a
        /// comma, a space sets the groups apart instead, so the two marks never read alike.
        /// </summary>
        private NumberFormatInfo LabelNumberFormat
        {
            get { return new NumberFormatInfo { NumberDecimalSeparator = SessionProfile.DecimalSymbol.ToString(), NumberGroupSeparator = SessionProfile.DecimalSymbol == ',' ? " " : "," }; }
        }
        private Color _BackgroundColor = Color.White;
        private Color _FrameColor = Color.FromArgb(0xff, 0x20, 0x20, 0x2F);
        private Color _TrackColor = Color.FromArgb(0xff, 0x40, 0x40, 0x40);
        private Color _ActiveTrackColor = Color.FromArgb(0xff, 0x00, 0x7F, 0x0E);
        private Color _TickColor = Color.FromArgb(0xff, 0x40, 0x40, 0x40);
        private Color _LockedColor = Color.FromArgb(200, 10, 10, 10);

        /// <summary>
        /// This gap is kept on each side of the thumb image across the track. It enters both the
        /// minimum cross size and the thumb's offset from the track edge.
        /// </summary>
        internal int _ThumbMargin = _PaddingTransversal;
        /// <summary>
        /// Holds the formatted texts for MinValue, the first steps after it and MaxValue as the
        /// last entry. Index 0 and the last index feed the end labels, and all entries feed the
        /// thumb label width. Init replaces this before any measuring.
        /// </summary>
        private string[] _Values = { "-" };

        internal Size _TicksLabelsSize = new Size(0, 0);
        internal Size _ThumbLabelSize = new Size(0, 0);
        /// <summary>
        /// The timer runs for one 1024 ms interval. Its Tick handler, attached in Init, stops it
        /// and repaints, which ends the lock overlay because OnPaint draws that overlay only while
        /// the timer is enabled.
        /// </summary>
        internal Timer _LockTimer = new Timer() { Interval = 1024 };
        [Obsolete("Provided for detecting inconsistences with old syntax (canvas' settings + scale factor from form).")]
        internal string _ScaleFactorVariable = "";
    #endregion

    #region    Constructors

        /// <summary>
        /// TickFrequency stays at 0 here, so painting falls back to Increment for tick spacing.
        /// Init runs last because the sizing reads the orientation, tick style and label flags set
        /// above.
        /// </summary>
        public SliderCanvas(SessionProfile sessionProfile) : base(sessionProfile)
        {
            DecimalPlaces = 0;
            Value = 0;
            MaxValue = 100;
            MinValue = 0;
            InitialValue = 0;
            Increment = 1;
            Orientation = Orientation.Horizontal;
            TickStyle = TickStyle.None;
            ShowTicksLabels = false;
            ShowThumbLabel = false;

            // The active area starts at the padding offset with zero size; Resize, reached through
            // Init, gives it its real size.
            TrackbarActiveArea = new RectangleF(_PaddingLongitudinal, _PaddingLongitudinal, 0, 0);

            Init();
        }


        /// <summary>
        /// Copies the settings, then rebuilds the label texts, sizes and timer handler for this
        /// instance through Init. ThumbActive, IsFocused and IsLocked start false rather than being
        /// copied.
        /// </summary>
        public SliderCanvas(SliderCanvas region) : base(region)
        {
            Orientation         = region.Orientation;
            TickStyle           = region.TickStyle;
            TrackbarActiveArea  = new RectangleF(region.TrackbarActiveArea.Location, region.TrackbarActiveArea.Size);
            DecimalPlaces       = region.DecimalPlaces;
            MaxValue            = region.MaxValue;
            MinValue            = region.MinValue;
            Value               = region.Value;
            InitialValue        = region.InitialValue;
            Increment           = region.Increment;
            TickFrequency       = region.TickFrequency;
            ShowTicksLabels     = region.ShowTicksLabels;
            ShowThumbLabel      = region.ShowThumbLabel;
            Init();
        }


        /// <summary>
        /// Clone goes through the copy constructor, so the copy gets its own timer handler and
        /// freshly computed sizes.
        /// </summary>
        public override RegionBase Clone()
        {
            return new SliderCanvas(this);
        }

    #endregion
        
    #region    Public Methods

        /// <summary>
        /// UpdateValuesList must fill _Values before UpdateSizes measures label sizes from it. Each
        /// call to Init adds one more Tick handler to this instance's timer.
        /// </summary>
        private void Init()
        {
            _LockTimer.Tick += delegate(object sender, EventArgs EventArgs)
            {
                _LockTimer.Stop();
                Invalidate();
            };
            UpdateValuesList();
            UpdateSizes(true);
        }

    #endregion

    #region    Public overrides

        /// <summary>
        /// Paints in layers, all placed from the clip rectangle's origin: the dark frame, then the
        /// white background, then either a red panel when MaxValue &lt;= MinValue or the slider.
        /// The red panel keeps the slider routines, which divide by MaxValue - MinValue, from
        /// running on an empty range. The value label and the lock overlay go on top.
        /// </summary>
        public override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Border = false;
            using (SolidBrush BackgroundBrush = new SolidBrush(_FrameColor))
            {
                RectangleF BackgroundRectangle = new Rectangle(e.ClipRectangle.X + _FrameMargin, e.ClipRectangle.Y + _FrameMargin, InnerBounds.Width - 2 * _FrameMargin, InnerBounds.Height - 2 * _FrameMargin);                
                e.Graphics.FillRectangle(BackgroundBrush, BackgroundRectangle);
            }
            using (SolidBrush BackgroundBrush = new SolidBrush(_BackgroundColor))
            {
                RectangleF BackgroundRectangle = new Rectangle(e.ClipRectangle.X + _PaddingLongitudinal, e.ClipRectangle.Y + _PaddingLongitudinal, InnerBounds.Width-_GlobalFrameSize, InnerBounds.Height-_GlobalFrameSize);
                e.Graphics.FillRectangle(BackgroundBrush, BackgroundRectangle);
            }
            if (MaxValue <= MinValue)
            {
                using (SolidBrush BackgroundBrush = new SolidBrush(_LockedColor))
                {
                    RectangleF BackgroundRectangle = new Rectangle(e.ClipRectangle.X + 2 * _FrameMargin, e.ClipRectangle.Y + 2 * _FrameMargin, InnerBounds.Width - 4 * _FrameMargin, InnerBounds.Height - 4 * _FrameMargin);
                    e.Graphics.FillRectangle(Brushes.Red, BackgroundRectangle);
                }
            }
            else if (Orientation == Orientation.Vertical)
            {
                PaintVerticalSlider(e);
            }
            else
            {
                PaintHorizontalSlider(e);
            }
            if (ShowThumbLabel)
            {
                // The label box is centred horizontally and its bottom sits 10 pixels (3 + 6 + 1)
                // above the region's bottom, in the space UpdateSizes reserved for it. The black
                // box starts one pixel lower than the text box.
                int PositionX = e.ClipRectangle.X + (e.ClipRectangle.Width - _ThumbLabelSize.Width) / 2;
                int PositionY = e.ClipRectangle.Bottom - _PaddingTransversal - (_PaddingLongitudinal - 1) - 1 - _ThumbLabelSize.Height;
                RectangleF PositionRectangle = new RectangleF(PositionX, PositionY, _ThumbLabelSize.Width, _ThumbLabelSize.Height);
                Rectangle BackgroundRectangle = new Rectangle(PositionX, PositionY + 1, _ThumbLabelSize.Width, _ThumbLabelSize.Height - 1);
                e.Graphics.FillRectangle(Brushes.Black, BackgroundRectangle);
                // Values are formatted with the session's decimal symbol; "N" also inserts group
                // separators, which are spaces when that symbol is a comma.
                e.Graphics.DrawString(Value.ToString("N" + DecimalPlaces, LabelNumberFormat), _ThumbLabelFont, Brushes.White,
                                  PositionRectangle, _LabelFormatCenter);
            }
            
            // The overlay needs all three conditions. The fill, with alpha 200, dims the whole
            // region, and the lock image is centred on it.
            if (IsFocused && IsLocked && _LockTimer.Enabled)
            {
                using (var BackgroundBrush = new SolidBrush(_LockedColor))
                {
                    e.Graphics.FillRectangle(BackgroundBrush, e.ClipRectangle.X, e.ClipRectangle.Y, InnerBounds.Width, InnerBounds.Height);
                }
                e.Graphics.DrawImageUnscaled(Resources.locked, e.ClipRectangle.X + (InnerBounds.Width - Resources.locked.Width)/2, e.ClipRectangle.Y + (InnerBounds.Height - Resources.locked.Height)/2);
            }
        }

        /// <summary>
        /// Maps Value to a pixel offset along the track. It then draws, top to bottom, optional top
        /// ticks and end labels, the track, its filled part, the thumb, and optional bottom ticks
        /// and labels.
        /// </summary>
        private void PaintHorizontalSlider(PaintEventArgs e)
        {
            decimal d_TrackbarLength = (decimal)_TrackbarLength;
            int MinX        = e.ClipRectangle.X + (int)TrackbarActiveArea.X + _PaddingLongitudinal + _TrackbarStartMargin;
            int MaxX        = MinX + _TrackbarLength;
            int TrackY      = e.ClipRectangle.Y + (int)TrackbarActiveArea.Y + _PaddingTransversal + _TrackbarLeftMargin;
            int ThumbY      = TrackY + 2*_ThumbMargin + Resources.thumb.Height;
            int ExtraLength = (int)Math.Floor(Resources.thumb.Width / 2.0) - 1;
            // The pre-decrement makes d_TrackbarLength hold L - 1, the last pixel index, from here
            // on, so Value = MaxValue lands on MaxX - 1. Example: L = 101, range 0..100 and Value
            // 50 give ActiveX = 100 * 50 / 100 = 50.
            int ActiveX     = (int)((--d_TrackbarLength) * (Value - MinValue) / (MaxValue - MinValue));

            // Tick spacing uses TickFrequency when positive, otherwise Increment. If ticks would
            // fall less than one pixel apart, the step becomes one pixel's worth of range.
            // Example: range 0..1000, L - 1 = 100 and Increment 1 give 100 * 1 / 1000 = 0.1 < 1,
            // so the step becomes 10. A zero or negative step is also replaced this way.
            decimal TickStep = (TickFrequency > 0) ? TickFrequency : Increment;
            if (d_TrackbarLength * TickStep / (MaxValue - MinValue) < 1)
            {
                TickStep = (MaxValue - MinValue) / d_TrackbarLength;
            }

            if (TickStyle == TickStyle.TopLeft || TickStyle == TickStyle.Both)
            {
                if (ShowTicksLabels)
                {
                    // Labels are centred on the end pixels: first on MinX, and after the shift by
                    // L - 1, on MaxX - 1, where the last tick is drawn.
                    int     PositionX = MinX - _TicksLabelsSize.Width / 2;
                    int     PositionY = TrackY - _TickSpace - _TicksLabelsSize.Height;
                    RectangleF PositionRectangle = new RectangleF(PositionX, PositionY, _TicksLabelsSize.Width, _TicksLabelsSize.Height);
                    e.Graphics.DrawString(_Values[0], _TicksLabelFont, Brushes.Black, PositionRectangle, _LabelFormatCenter);
                    PositionRectangle.X += _TrackbarLength - 1;
                    e.Graphics.DrawString(_Values[_Values.Length - 1], _TicksLabelFont, Brushes.Black, PositionRectangle, _LabelFormatCenter);
                }
                using (var TickPen = new Pen(_TickColor, 1))
                {
                    // Ticks stand just above the track, and the two end ticks are one pixel longer
                    // than the others. Intermediate ticks run from MinValue + TickStep while below
                    // MaxValue, so none is drawn for MaxValue itself.
                    int MinY = TrackY - _PaddingTransversal - 2;
                    int MaxY = MinY + 2;
                    int PosX = MinX;

                    e.Graphics.DrawLine(TickPen, PosX, MinY - 1, PosX, MaxY);
                    for (decimal NextTick = (MinValue + TickStep); NextTick < MaxValue; NextTick += TickStep)
                    {
                        PosX = MinX + (int) (d_TrackbarLength * (NextTick - MinValue) / (MaxValue - MinValue));
                        e.Graphics.DrawLine(TickPen, PosX, MinY, PosX, MaxY);
                    }
                    PosX = MaxX - 1;
                    e.Graphics.DrawLine(TickPen, PosX, MinY - 1, PosX, MaxY);
                }
            }
            // The back track extends ExtraLength (half the thumb width rounded down, less one)
            // past both ends, so it reaches under the thumb at either extreme. It is 3 pixels
            // thick and sits at the thumb's mid-height.
            RectangleF BackTrack = new RectangleF(MinX - ExtraLength, TrackY + _ThumbMargin + Resources.thumb.Height / 2 - 1, _TrackbarLength + 2 * ExtraLength, _PaddingTransversal);
            using (var TrackBrush = new SolidBrush(_TrackColor))
                e.Graphics.FillRectangle(TrackBrush, BackTrack);
            // The filled part starts at the back track's own left edge, so it also covers the
            // extension before MinX, and it runs ActiveX pixels along the track's middle row.
            using (var ActivePen = new Pen(_ActiveTrackColor, 3))
                e.Graphics.DrawLine(ActivePen, BackTrack.X, BackTrack.Y + 1, BackTrack.X + ActiveX, BackTrack.Y + 1);
            // The thumb's left edge is MinX + ActiveX - (ExtraLength + 1). Since ExtraLength + 1
            // is half the thumb width rounded down, a thumb of even width is centred on MinX +
            // ActiveX.
            Point ThumbLocation = new Point((int)BackTrack.X + ActiveX - 1, TrackY + _ThumbMargin);
            if (ThumbActive == false)
            {
                e.Graphics.DrawImage(Resources.thumb, ThumbLocation);
            }
            else
            {
                e.Graphics.DrawImage(Resources.thumb_active, ThumbLocation);
            }
            // Bottom ticks start two pixels below ThumbY, the far edge of the thumb band (track
            // top, both margins and thumb height). The end ticks reach one pixel lower, and the
            // labels go below the ticks.
            if (TickStyle == TickStyle.BottomRight || TickStyle == TickStyle.Both)
            {
                using (var TickPen = new Pen(_TickColor, 1))
                {
                    int MinY = ThumbY + 2;
                    int MaxY = MinY + 2;
                    int PosX = MinX;

                    e.Graphics.DrawLine(TickPen, PosX, MinY, PosX, MaxY + 1);
                    for (decimal NextTick = (MinValue + TickStep); NextTick < MaxValue; NextTick += TickStep)
                    {
                        PosX = MinX + (int)(d_TrackbarLength * (NextTick - MinValue) / (MaxValue - MinValue));
                        e.Graphics.DrawLine(TickPen, PosX, MinY, PosX, MaxY);
                    }
                    PosX = MaxX - 1;
                    e.Graphics.DrawLine(TickPen, PosX, MinY, PosX, MaxY + 1);
                }
                if (ShowTicksLabels)
                {
                    int     PositionX = MinX - _TicksLabelsSize.Width / 2;
                    int     PositionY = ThumbY + _TickSpace - 2;
                    RectangleF PositionRectangle = new RectangleF(PositionX, PositionY, _TicksLabelsSize.Width, _TicksLabelsSize.Height);
                    e.Graphics.DrawString(_Values[0], _TicksLabelFont, Brushes.Black, PositionRectangle, _LabelFormatCenter);
                    PositionRectangle.X += _TrackbarLength-1;
                    e.Graphics.DrawString(_Values[_Values.Length - 1], _TicksLabelFont, Brushes.Black, PositionRectangle, _LabelFormatCenter);
                }
            }
        }

        /// <summary>
        /// Uses the horizontal scheme turned upright. MinY at the top is placed with the end
        /// margin, MinValue sits at the bottom, and the thumb offset is measured from the top, so
        /// larger values move the thumb up.
        /// </summary>
        private void PaintVerticalSlider(PaintEventArgs e)
        {
            decimal d_TrackbarLength = _TrackbarLength;
            int MinY        = e.ClipRectangle.Top + (int)TrackbarActiveArea.Y + _PaddingLongitudinal + _TrackbarEndMargin;
            int MaxY        = MinY + _TrackbarLength;
            int TrackX      = e.ClipRectangle.X + (int)TrackbarActiveArea.X + _PaddingTransversal + _TrackbarLeftMargin;
            int ThumbX      = TrackX + 2*_ThumbMargin + Resources.thumb.Width;
            int ExtraLength = (int)Math.Floor(Resources.thumb.Height / 2.0) - 1;
            // Subtracting the fraction from 1 flips the direction. With L = 101 over 0..100, Value
            // 100 gives ActiveY = 0 (the top) and Value 25 gives 100 * 0.75 = 75.
            int ActiveY     = (int)((--d_TrackbarLength) * (1- (Value - MinValue) / (MaxValue - MinValue)));

            decimal TickStep = (TickFrequency > 0) ? TickFrequency : Increment;
            if (d_TrackbarLength * TickStep / (MaxValue - MinValue) < 1)
            {
                TickStep = (MaxValue - MinValue) / d_TrackbarLength;
            }

            if (TickStyle == TickStyle.TopLeft || TickStyle == TickStyle.Both)
            {
                if (ShowTicksLabels)
                {
                    // Left labels are right-aligned in a box ending _TickSpace before the track.
                    // The MinValue text is centred near the bottom end, and the MaxValue text is
                    // moved up by L - 1 to the top end.
                    int     PositionX = TrackX - _TickSpace - _TicksLabelsSize.Width;
                    int     PositionY = MaxY - _TicksLabelsSize.Height/2 - 2;
                    RectangleF PositionRectangle = new RectangleF(PositionX, PositionY, _TicksLabelsSize.Width, _TicksLabelsSize.Height);
                    e.Graphics.DrawString(_Values[0], _TicksLabelFont, Brushes.Black, PositionRectangle, _LabelFormatRight);
                    PositionRectangle.Y -= _TrackbarLength - 1;
                    e.Graphics.DrawString(_Values[_Values.Length - 1], _TicksLabelFont, Brushes.Black, PositionRectangle, _LabelFormatRight);
                }
                    
                using (var TickPen = new Pen(_TickColor, 1))
                {
                    int MinX = TrackX - _TickSpace + 4;
                    int MaxX = MinX + 2;
                    // Ticks are placed from the bottom: MaxY - 1 stands for MinValue and MinY for
                    // MaxValue. Each end tick is one pixel longer toward the left.
                    int PosY = MaxY - 1;

                    e.Graphics.DrawLine(TickPen, MinX-1, PosY, MaxX, PosY);
                    for (decimal NextTick = (MinValue + TickStep); NextTick < MaxValue; NextTick += TickStep)
                    {
                        PosY = MaxY - 1 - (int)(d_TrackbarLength * (NextTick - MinValue) / (MaxValue - MinValue));
                        e.Graphics.DrawLine(TickPen, MinX, PosY, MaxX, PosY);
                    }
                    PosY = MinY;
                    e.Graphics.DrawLine(TickPen, MinX-1, PosY, MaxX, PosY);
                }
            }
            RectangleF BackTrack = new RectangleF(TrackX + _ThumbMargin + Resources.thumb.Width/2 - 1, MinY - ExtraLength, _PaddingTransversal, _TrackbarLength + 2 * ExtraLength);
            using (var TrackBrush = new SolidBrush(_TrackColor))
                e.Graphics.FillRectangle(TrackBrush, BackTrack);
            // The filled part runs from the bottom of the back track up to ActiveY, so it covers
            // the range below the thumb, including the lower extension.
            using (var ActivePen = new Pen(_ActiveTrackColor, 3))
                e.Graphics.DrawLine(ActivePen, BackTrack.X + 1, BackTrack.Bottom, BackTrack.X + 1, BackTrack.Y+ActiveY);
            Point ThumbLocation = new Point(TrackX + _ThumbMargin, (int)BackTrack.Y + ActiveY - 1);
            if (ThumbActive == false)
            {
                e.Graphics.DrawImage(Resources.thumb, ThumbLocation);
            }
            else
            {
                e.Graphics.DrawImage(Resources.thumb_active, ThumbLocation);
            }
            if (TickStyle == TickStyle.BottomRight || TickStyle == TickStyle.Both)
            {
                using (var TickPen = new Pen(_TickColor, 1))
                {
                    // Right ticks start three pixels past the thumb band, with the end ticks one
                    // pixel longer to the right. Their labels are left-aligned, _TickSpace past
                    // the band.
                    int MinX = ThumbX + 3;
                    int MaxX = MinX + 2;
                    int PosY = MaxY - 1;

                    e.Graphics.DrawLine(TickPen, MinX, PosY, MaxX + 1, PosY);
                    for (decimal NextTick = (MinValue + TickStep); NextTick < MaxValue; NextTick += TickStep)
                    {
                        PosY = MaxY - 1 - (int)(d_TrackbarLength * (NextTick - MinValue) / (MaxValue - MinValue));
                        e.Graphics.DrawLine(TickPen, MinX, PosY, MaxX, PosY);
                    }
                    PosY = MinY;
                    e.Graphics.DrawLine(TickPen, MinX, PosY, MaxX + 1, PosY);
                }
                if (ShowTicksLabels)
                {
                    int     PositionX = ThumbX + _TickSpace;
                    int     PositionY = MaxY - _TicksLabelsSize.Height/2 - 2;
                    RectangleF PositionRectangle = new RectangleF(PositionX, PositionY, _TicksLabelsSize.Width, _TicksLabelsSize.Height);
                    e.Graphics.DrawString(_Values[0], _TicksLabelFont, Brushes.Black, PositionRectangle, _LabelFormatLeft);
                    PositionRectangle.Y -= _TrackbarLength-1;
                    e.Graphics.DrawString(_Values[_Values.Length - 1], _TicksLabelFont, Brushes.Black, PositionRectangle, _LabelFormatLeft);
                }
            }
        }
        
        /// <summary>
        /// Along the track the region keeps its current size, but not less than the minimum; across
        /// the track it is pinned to the minimum. The track length is the length along the track
        /// less 28 pixels and both end margins, so at the minimum size it equals
        /// _MinTrackbarLength. Example: horizontal, margins 8 and 8, width 300 gives L = 300 - 28 -
        /// 16 = 256.
        /// </summary>
        protected override void Resize()
        {
            int NewMinWidth;
            int NewMinHeight;
            int NewTrackbarLengthBuffer = 0;
            
            NewMinWidth = Size.Width;
            NewMinHeight = Size.Height;
            
            if (Orientation == Orientation.Vertical)
            {
                NewMinWidth = _MinWidth;
                NewMinHeight = Math.Max(NewMinHeight, _MinHeight);
                NewTrackbarLengthBuffer = NewMinHeight;
            }
            else 
            {
                NewMinWidth = Math.Max(NewMinWidth, _MinWidth);
                NewMinHeight = _MinHeight;
                NewTrackbarLengthBuffer = NewMinWidth;                
            }

            // The active area used for hit testing keeps its location and takes the region size
            // less 14 pixels.
            TrackbarActiveArea = new RectangleF(TrackbarActiveArea.Location, new SizeF(NewMinWidth - _GlobalFrameSize, NewMinHeight - _GlobalFrameSize));
            _TrackbarLength = NewTrackbarLengthBuffer - _GlobalEmptyLongitudinal - _TrackbarStartMargin - _TrackbarEndMargin;
            
            
            // The clamped size is written back before the base class handles the resize.
            Size = new Size(NewMinWidth, NewMinHeight);            
            base.Resize();
        }

        public override void OnEvaluation(Store store)
        {
        }

    #endregion

    #region    Protected overrides

        /// <summary>
        /// Turns a point in TrackbarActiveArea's coordinates into a Value. Points outside the area
        /// leave Value unchanged, and points beyond either track end give MinValue or MaxValue.
        /// Points on the track are interpolated linearly over _TrackbarLength and then snapped. The
        /// region is repainted in every case.
        /// </summary>
        public void UpdateValueOnMouseLocation(Point MouseLocation)
        {
            if (TrackbarActiveArea.Contains(MouseLocation))
            {
                decimal NewValue = 0;
                bool    IsWithinRange = false;
                if (Orientation == Orientation.Vertical)
                {
                    // The top end is MaxValue in vertical mode, so points above the end margin
                    // give MaxValue and points below the start margin give MinValue.
                    if (MouseLocation.Y < TrackbarActiveArea.Top + _PaddingLongitudinal + _TrackbarEndMargin)
                    {
                        Value = MaxValue;
                    }
                    else if (MouseLocation.Y > TrackbarActiveArea.Bottom - _PaddingLongitudinal - _TrackbarStartMargin)
                    {
                        Value = MinValue;
                    }
                    else
                    {
                        NewValue = MinValue + (MaxValue - MinValue) * ((decimal)TrackbarActiveArea.Bottom - MouseLocation.Y - _PaddingLongitudinal - _TrackbarStartMargin + 1) / (decimal)_TrackbarLength;
                        IsWithinRange = true;
                    }
                }
                else
                {
                    if (MouseLocation.X < TrackbarActiveArea.Left +  _PaddingLongitudinal + _TrackbarStartMargin)
                    {
                        Value = MinValue;
                    }
                    else if (MouseLocation.X > TrackbarActiveArea.Right - _PaddingLongitudinal - _TrackbarEndMargin)
                    {
                        Value = MaxValue;
                    }
                    else
                    {
                        // Uses the offset from the track start, less one, divided by L. Example: L
                        // = 101 on 0..100 with a point 51 pixels past the margin gives 100 * 50 /
                        // 101, about 49.5, before snapping.
                        NewValue = MinValue + (MaxValue - MinValue) * (MouseLocation.X - (decimal)TrackbarActiveArea.Left - _PaddingLongitudinal - _TrackbarStartMargin - 1) / _TrackbarLength;
                        IsWithinRange = true;
                    }
                }
                if (IsWithinRange)
                {
                    Value = NewValue;
                    // Results at or past either end clamp to that end. Otherwise Value rounds to
                    // the nearest multiple of Increment counted from MinValue, except that past
                    // the midpoint of a shorter last step it goes to MaxValue. Example: 0..10 with
                    // Increment 3 leaves remainder 1, so the threshold is 9.5; 9.6 gives 10, and
                    // 8.0 gives round(2.67) * 3 = 9. Math.Round on decimals rounds halves to the
                    // even integer.
                    if (NewValue >= MaxValue)
                        Value = MaxValue;
                    else if (NewValue <= MinValue)
                        Value = MinValue;
                    else if (NewValue > (MaxValue - ((MaxValue - MinValue) % Increment)/2))
                        Value = MaxValue;
                    else
                        Value = MinValue + Math.Round((NewValue - MinValue) / Increment) * Increment;
                }
            }
            Invalidate();
        }

        /// <summary>
        /// Stores the free space on the four sides of the track as margins and derives the minimum
        /// region size. Passing false updates these values without resizing now.
        /// </summary>
        public void UpdateSizes(bool resize = true)
        {
            int _SpaceBefore = 0;
            int _SpaceAfter = 0;
            int _SpaceUnder = 0;
            int _SpaceOver = 0;

            // _SpaceUnder is the top or left side and _SpaceOver the bottom or right. Each side
            // that carries ticks gets _TickSpace.
            if (TickStyle != TickStyle.None)
            {
                CalculateTicksLabelsSize();
                if (TickStyle == TickStyle.BottomRight)
                {
                    _SpaceOver = _TickSpace;
                }
                else if (TickStyle == TickStyle.TopLeft)
                {
                    _SpaceUnder = _TickSpace;
                }
                else if (TickStyle == TickStyle.Both)
                {
                    _SpaceUnder = _TickSpace;
                    _SpaceOver = _TickSpace;
                }
            }

            if (Orientation == Orientation.Vertical)
            {
                if ((TickStyle != TickStyle.None) && (ShowTicksLabels))
                {
                    // With end labels, each end of a vertical track leaves room for half of the
                    // taller of the thumb band and a label, since both are centred on the end
                    // pixels. Example: a thumb 11 pixels high with margins of 3 gives a 17-pixel
                    // band, and a 12-pixel label gives max(17, 12) / 2 = 8.
                    _SpaceAfter = Math.Max(2 * _ThumbMargin + Resources.thumb.Height, _TicksLabelsSize.Height)/2;
                    if (TickStyle == TickStyle.BottomRight)
                    {
                        _SpaceOver += _TicksLabelsSize.Width;
                    }
                    else if (TickStyle == TickStyle.TopLeft)
                    {
                        _SpaceUnder += _TicksLabelsSize.Width;
                    }
                    else if (TickStyle == TickStyle.Both)
                    {
                        _SpaceUnder += _TicksLabelsSize.Width;
                        _SpaceOver += _TicksLabelsSize.Width;
                    }
                }
                else
                {
                    _SpaceAfter = _ThumbMargin + Resources.thumb.Height/2;
                }
                _SpaceBefore = _SpaceAfter;

                // A thumb label wider than the thumb band adds half its excess to each side,
                // unless that side already has more. Its height goes to the bottom end, where
                // OnPaint draws it. Example: a label 40 wide against a band of 17 gives
                // round(11.5) = 12 per side.
                if (ShowThumbLabel)
                {
                    CalculateThumbLabelSize();
                    double double_SpaceWidth = Math.Max(0, Math.Round((_ThumbLabelSize.Width - (2*_ThumbMargin + Resources.thumb.Width)) / 2.0));
                    _SpaceUnder = (int)Math.Max(_SpaceUnder, double_SpaceWidth);
                    _SpaceOver = (int)Math.Max(_SpaceOver, double_SpaceWidth);
                    _SpaceBefore += _ThumbLabelSize.Height;
                }
              
                _MinWidth = _SpaceUnder + 2 * _ThumbMargin + Resources.thumb.Width + _SpaceOver + _GlobalEmptyTransversal;
                _MinHeight = _SpaceBefore + _MinTrackbarLength + _SpaceAfter + _GlobalEmptyLongitudinal;                
                
            }
            else
            {
                // Horizontally the thumb label sits below the track, so its height is added to the
                // bottom side.
                if (ShowThumbLabel)
                {
                    CalculateThumbLabelSize();
                    _SpaceOver += _ThumbLabelSize.Height;
                }
                if ((TickStyle != TickStyle.None) && (ShowTicksLabels))
                {
                    // Each horizontal end keeps room for half of the wider of the thumb band and
                    // an end label, since both are centred on the end pixels.
                    _SpaceBefore = Math.Max(2 * _ThumbMargin + Resources.thumb.Width, _TicksLabelsSize.Width) / 2;
                    if (TickStyle == TickStyle.BottomRight)
                    {
                        _SpaceOver += _TicksLabelsSize.Height;
                    }
                    else if (TickStyle == TickStyle.TopLeft)
                    {
                        _SpaceUnder += _TicksLabelsSize.Height;
                    }
                    else if (TickStyle == TickStyle.Both)
                    {
                        _SpaceUnder += _TicksLabelsSize.Height;
                        _SpaceOver += _TicksLabelsSize.Height;
                    }
                }
                else
                {
                    _SpaceBefore = _ThumbMargin + Resources.thumb.Width/2;
                }
                _SpaceAfter = _SpaceBefore;

                // Minimum width holds both end margins, the 101-pixel minimum track and 28 pixels;
                // minimum height stacks both side spaces, the thumb band and 20 pixels.
                _MinWidth = _SpaceBefore + _MinTrackbarLength + _SpaceAfter + _GlobalEmptyLongitudinal;
                _MinHeight = _SpaceUnder + 2 * _ThumbMargin + Resources.thumb.Height + _SpaceOver + _GlobalEmptyTransversal;
            }
            // Painting, hit testing and Resize read these margins, and _TrackbarLeftMargin offsets
            // the track from the top or left edge.
            _TrackbarStartMargin = _SpaceBefore;
            _TrackbarEndMargin = _SpaceAfter;
            _TrackbarLeftMargin = _SpaceUnder;
            _TrackbarRightMargin = _SpaceOver;
            
            
            if (resize)
                Resize();
        }

        /// <summary>
        /// Formats MinValue and up to 19 further steps of Increment, then appends MaxValue.
        /// Example: 0..100 with step 1 gives "0" through "19" plus "100", 21 entries. The loop
        /// bound is at most MinValue when Increment is zero or negative, and nothing runs when
        /// MaxValue &lt;= MinValue; in both cases only the MaxValue text is listed.
        /// </summary>
        internal void UpdateValuesList()
        {
            List<string> _ValuesBuffer = new List<string>();
            
            for (decimal i=MinValue; i< Math.Min(MaxValue, MinValue+_GlobalEmptyTransversal * Increment); i+= Increment)
            {
                _ValuesBuffer.Add(i.ToString("N" + DecimalPlaces, LabelNumberFormat));
            }
            _ValuesBuffer.Add(MaxValue.ToString("N" + DecimalPlaces, LabelNumberFormat));
            _Values = _ValuesBuffer.ToArray();
        }

        /// <summary>
        /// Width is that of the widest listed text with one extra character appended, and height is
        /// that of the first text. A 1x1 bitmap supplies the Graphics used for measuring, and sizes
        /// are truncated to whole pixels.
        /// </summary>
        internal void CalculateThumbLabelSize()
        {
            float width = 0;
            float height = 0;
            using (Bitmap MeasureBitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(MeasureBitmap))
            {
                for (int i = 0; i < _Values.Length; i++)
                {
                    SizeF measure = g.MeasureString(_Values[i] + "#", _ThumbLabelFont);
                    width = Math.Max(width, measure.Width);
                    if (i == 0)
                        height = measure.Height;
                }
            }
            _ThumbLabelSize = new Size((int)width, (int)height);
        }

        /// <summary>
        /// Only the end labels are drawn, so only the first and last entries are measured, each
        /// with one extra character. The box width is the wider of the two.
        /// </summary>
        internal void CalculateTicksLabelsSize()
        {
            float width = 0;
            float height = 0;
            using (Bitmap MeasureBitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(MeasureBitmap))
            {
                    SizeF measure0 = g.MeasureString(_Values[0] + "#", _TicksLabelFont);
                    SizeF measure1 = g.MeasureString(_Values[_Values.Length-1] + "#", _TicksLabelFont);
                    width = Math.Max(measure0.Width, measure1.Width);
                    height = measure0.Height;
            }
            _TicksLabelsSize = new Size((int)width, (int)height);
        }

#endregion
    }
}
