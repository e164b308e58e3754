/*
 * Models a worksheet slider that holds a decimal value between MinValue and MaxValue, lays itself
 * out, paints itself and turns a mouse position into a snapped value. Construction runs
 * UpdateValuesList and then UpdateSizes, and that order matters: the label list is what the size
 * methods measure, the measured sizes set the margins, and Resize then derives the track length
 * from those margins. OnPaint reads the margins, track length and label sizes to place the frame,
 * track, thumb, ticks and labels. UpdateValueOnMouseLocation maps a point back onto that same
 * track. After changing range, step, orientation or tick settings, both updates must be repeated
 * so that painting and hit testing agree.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using SMath.Controls;
using SMath.Drawing;
using SMath.Math;
using SMath.Math.Numeric;
using SMath.Manager;
using System.Globalization;
using Graphics = SMath.Drawing.Graphics;

namespace SliderRegion
{
	/// <summary>
	/// Region that keeps the slider settings and all layout state. Painting draws no track when
	/// MaxValue is not above MinValue, because every position formula divides by that range.
	/// </summary>
	public class SliderCanvas : RegionEvaluable
	{
		#region [Variables]

		/// <summary>
		/// Current value, which OnPaint uses to place the thumb and fill the thumb label.
		/// UpdateValueOnMouseLocation keeps it within MinValue..MaxValue, but the setter itself
		/// does not clamp.
		/// </summary>
		public decimal Value {get; set;}
		public decimal MaxValue {get; set;}
		public decimal MinValue {get; set;}
		public decimal InitialValue {get; set;}
		/// <summary>
		/// Step used both to snap mouse-chosen values and to space the entries of the label list.
		/// </summary>
		public decimal Increment {get; set;}
		/// <summary>
		/// Tick spacing in value units; zero or below falls back to Increment.
		/// </summary>
		public decimal TickFrequency {get; set;}
		public int DecimalPlaces {get; set;}
		public System.Windows.Forms.Orientation Orientation {get; set;}
		public System.Windows.Forms.TickStyle TickStyle {get; set;}
        /// <summary>
        /// Area in region coordinates that accepts mouse input. Its location stays at the padding
        /// offset set in the constructor, while Resize sets its size to the region size minus the
        /// frame.
        /// </summary>
        public RectangleF TrackbarActiveArea {get; set;}
        public bool ShowThumbLabel {get; set;}
        public bool ShowTicksLabels {get; set;}
        /// <summary>
        /// Selects the active thumb image when painting.
        /// </summary>
        public bool ThumbActive;
        public bool IsFocused;
        /// <summary>
        /// Together with IsFocused, lets OnPaint draw the lock overlay, but only while _LockTimer
        /// is running.
        /// </summary>
        public bool IsLocked;

		internal const int _FrameMargin = 6;
		internal const int _FrameBorder = 1;
		internal const int _PaddingLongitudinal = 7;
		internal const int _PaddingTransversal = 3;
		internal const int _ThumbPadding = 1;
        internal const int _TickSpace = 10;
        internal const int _MinTrackbarLength = 101;
        /// <summary>
        /// The space the two frame edges take on each axis.
        /// </summary>
        internal const int _GlobalFrameSize = 2 * _FrameMargin + 2 * _FrameBorder;
		/// <summary>
		/// Space along the track that the track cannot use: 2*6 + 2*1 + 2*7 = 28.
		/// </summary>
		internal const int _GlobalEmptyLongitudinal = 2 * _FrameMargin + 2 * _FrameBorder + 2 * _PaddingLongitudinal;
        internal const int _GlobalEmptyTransversal = 2 * _FrameMargin + 2 * _FrameBorder + 2 * _PaddingTransversal;

		/// <summary>
		/// Smallest region size for the current settings, computed by UpdateSizes and enforced by
		/// Resize.
		/// </summary>
		private int _MinWidth, _MinHeight;
		/// <summary>
		/// Start and end margins run along the track; left and right margins run across it. On a
		/// horizontal slider the left margin is the band above the thumb and the right margin the
		/// band below. A vertical track starts at the bottom.
		/// </summary>
		private int _TrackbarLength, _TrackbarStartMargin, _TrackbarEndMargin, _TrackbarLeftMargin, _TrackbarRightMargin;

		private readonly FontInfo _TicksLabelFont = new FontInfo(Graphics.Specifics.GenericMonospace, 8f, FontfaceStyle.Regular);
		private readonly FontInfo _ThumbLabelFont = new FontInfo(Graphics.Specifics.GenericMonospace, 9f, FontfaceStyle.Bold);
		private readonly StringOptions _LabelFormatCenter = StringOptions.GenericDefault;
		private readonly StringOptions _LabelFormatLeft = StringOptions.GenericDefault;
		private readonly StringOptions _LabelFormatRight = StringOptions.GenericDefault;
		/// <summary>
		/// The invariant number format with the session's decimal symbol; when that symbol is a
		/// comma, a space sets the groups apart instead, so the two marks never read alike.
		/// </summary>
		private NumberFormatInfo LabelNumberFormat
		{
			get { return new NumberFormatInfo { NumberDecimalSeparator = SessionProfile.DecimalSymbol.ToString(), NumberGroupSeparator = SessionProfile.DecimalSymbol == ',' ? " " : "," }; }
		}
		private readonly Color _BackgroundColor = Color.White;
		private readonly Color _FrameColor = Color.FromArgb(255, 32, 32, 47);
		private readonly Color _TrackColor = Color.FromArgb(255, 64, 64, 64);
		private readonly Color _ActiveTrackColor = Color.FromArgb(255, 0, 127, 14);
		private readonly Color _TickColor = Color.FromArgb(255, 64, 64, 64);
        private readonly Color _LockedColor = Color.FromArgb(200, 10, 10, 10);

        /// <summary>
        /// Gap kept around the thumb image inside its band.
        /// </summary>
        internal int _ThumbMargin = 3;

		/// <summary>
		/// Formatted labels from MinValue in Increment steps, always ending with MaxValue. Only the
		/// first and last are drawn, but all of them are measured for the thumb label width.
		/// </summary>
		private string[] _Values = new string[] {"-"};
		private SizeF _TicksLabelStartSize = new Size(0, 0);
		private SizeF _TicksLabelEndSize = new Size(0, 0);
		internal SizeF _ThumbLabelSize = new Size(0, 0);
		internal Size _TicksLabelsMaxSize = new Size(0, 0);
		internal Size _ThumbLabelMaxSize = new Size(0, 0);

        /// <summary>
        /// Keeps the lock overlay visible for 1024 ms once started; its Tick handler stops it and
        /// repaints.
        /// </summary>
        internal System.Windows.Forms.Timer _LockTimer = new System.Windows.Forms.Timer {Interval = 1024};

        [Obsolete("Provided for detecting inconsistences with old syntax (canvas' settings + scale factor from form).")]
        internal string _ScaleFactorVariable = "";

        #endregion
		#region [Constructors]

		/// <summary>
		/// Create a new instance of SliderCanvas with the given session profile.
		/// Sets the initial values for properties.
		/// </summary>
		public SliderCanvas(SessionProfile sessionProfile) : base(sessionProfile)
		{
			DecimalPlaces = 0;
			Value = decimal.Zero;
			MaxValue = 100;
			MinValue = decimal.Zero;
			InitialValue = decimal.Zero;
			Increment = decimal.One;
			Orientation = System.Windows.Forms.Orientation.Horizontal;
			TickStyle = System.Windows.Forms.TickStyle.None;
			ShowTicksLabels = false;
			ShowThumbLabel = false;
            // Only the location matters here; Resize, reached through UpdateSizes in Init,
            // replaces the size.
            TrackbarActiveArea = new RectangleF(_PaddingLongitudinal, _PaddingLongitudinal, 0, 0);

			// Init must follow the defaults because it formats labels and computes sizes from
			// them.
			Init();
		}	

		// Copy constructor.
		public SliderCanvas(SliderCanvas region) : base(region)
		{
			// Copies the settings but not the focus, lock or thumb state. Init then wires this
			// instance's own timer and recomputes labels and sizes.
			Orientation = region.Orientation;
			TickStyle = region.TickStyle;
			TrackbarActiveArea = new RectangleF( region.TrackbarActiveArea.Location, region.TrackbarActiveArea.Size);
			DecimalPlaces = region.DecimalPlaces;
			MaxValue = region.MaxValue;
			MinValue = region.MinValue;
			Value = region.Value;
			InitialValue = region.InitialValue;
			Increment = region.Increment;
			TickFrequency = region.TickFrequency;
			ShowTicksLabels = region.ShowTicksLabels;
			ShowThumbLabel = region.ShowThumbLabel;
			Init();
		}
		
		public override RegionBase Clone() {
			return new SliderCanvas(this);
		}

		#endregion
		#region [Main methods]
		
		/// <summary>
		/// Method to create and/or initialize private objects.
		/// </summary>
		private void Init()
		{
			// Stopping the timer is what ends the overlay: the repaint that follows sees
			// _LockTimer disabled.
			_LockTimer.Tick += (sender, e) => {
				_LockTimer.Stop();
				Invalidate();
			};
			UpdateValuesList();
			UpdateSizes();
		}

		#endregion
		#region [Paint]

		public override void OnPaint(PaintEventOptions e)
		{
			// The frame is drawn below as a dark rectangle with a white one inset by _FrameBorder.
			base.OnPaint(e);

			Border = false;

			// Draw additional borders

			// External border
			ColorBrush borderBrush = new ColorBrush(_FrameColor);
			// Outer frame inset by _FrameMargin on each side and shifted half a pixel up and left,
			// like every rectangle in this method.
			RectangleF externalRect = new RectangleF(e.ClipRectangle.X + _FrameMargin - 0.5f, e.ClipRectangle.Y + _FrameMargin - 0.5f, InnerBounds.Width - 2 * _FrameMargin, (InnerBounds.Height - 2 * _FrameMargin));
			e.Graphics.FillRectangle(borderBrush, externalRect.X, externalRect.Y, externalRect.Width, externalRect.Height);

            var  internalBrush = new ColorBrush(_BackgroundColor);
            // Inset one pixel further, so the dark rectangle shows as a one-pixel border.
            var  internalRect = new RectangleF(e.ClipRectangle.X + _FrameMargin + _FrameBorder - 0.5f, e.ClipRectangle.Y + _FrameMargin + _FrameBorder - 0.5f, InnerBounds.Width - _GlobalFrameSize, (InnerBounds.Height - _GlobalFrameSize));
            e.Graphics.FillRectangle(internalBrush, internalRect.X, internalRect.Y, internalRect.Width, internalRect.Height);

            // An empty or inverted range paints a red block instead of the slider. This also
            // keeps the paint methods from dividing by a zero MaxValue - MinValue.
            if (MaxValue <= MinValue) {
                var  errorRect = new RectangleF(e.ClipRectangle.X + 2 * _FrameMargin - 0.5f, e.ClipRectangle.Y + 2 * _FrameMargin - 0.5f, InnerBounds.Width - 4 * _FrameMargin, (InnerBounds.Height - 4 * _FrameMargin));
                e.Graphics.FillRectangle(ColorBrushes.Red, errorRect.X, errorRect.Y, errorRect.Width, errorRect.Height);
            } else if (Orientation == System.Windows.Forms.Orientation.Vertical) {
			    PaintVerticalSlider(e);
		    } else {
			    PaintHorizontalSlider(e);
		    }

            if (ShowThumbLabel) {
                // The label box is centred horizontally and sits at the bottom inside the
                // frame. This is why UpdateSizes reserves its height in the start margin
                // (vertical) or the lower band (horizontal).
                var xt = e.ClipRectangle.X + (e.ClipRectangle.Width - _ThumbLabelMaxSize.Width) / 2f;
                var yt = e.ClipRectangle.Bottom - _PaddingTransversal - _FrameMargin - _FrameBorder - _ThumbLabelMaxSize.Height;
                var lRect = new RectangleF(xt - 0.5f, yt - 0.5f, _ThumbLabelMaxSize.Width, _ThumbLabelMaxSize.Height);
                e.Graphics.FillRectangle(ColorBrushes.Black, lRect.X, lRect.Y, lRect.Width, lRect.Height);
                // The text is centred with _ThumbLabelSize, so it depends on
                // CalculateThumbLabelSize having measured the current text. Example: Value
                // 3.14159 with DecimalPlaces 2 formats as "3.14", with the session decimal
                // symbol in place of the dot.
                e.Graphics.DrawString(Value.ToString("N" + DecimalPlaces.ToString(), LabelNumberFormat), _ThumbLabelFont, ColorBrushes.White, lRect.X + (lRect.Width - _ThumbLabelSize.Width) / 2f, lRect.Y + (lRect.Height - _ThumbLabelSize.Height) / 2f, _LabelFormatCenter);
            }

            // The overlay darkens the whole region and centres the lock image on it.
            if(IsFocused && IsLocked && _LockTimer.Enabled) {
                var lockedBrush = new ColorBrush(_LockedColor);
                var lockedRect =  new RectangleF((e.ClipRectangle.X), (e.ClipRectangle.Y), InnerBounds.Width, InnerBounds.Height);
                e.Graphics.FillRectangle(lockedBrush, lockedRect.X, lockedRect.Y, lockedRect.Width, lockedRect.Height);
                e.Graphics.DrawImage(Graphics.Specifics.BitmapFromNativeImage(Resources.locked), e.ClipRectangle.X + (InnerBounds.Width - Resources.locked.Width) / 2, e.ClipRectangle.Y + (InnerBounds.Height - Resources.locked.Height) / 2);
            }
		}
		
		/// <summary>
		/// Invoked from 'OnPaint', paints thumb control and if set, ticks,
		/// for horizontal sliders.
		/// </summary>
		private void PaintHorizontalSlider(PaintEventOptions e)
		{
			var decTrackbarLength = (decimal)(_TrackbarLength);
            // x0 is the first track pixel: clip origin plus active area offset, padding and start
            // margin. The track ends at x1 = x0 + _TrackbarLength.
            var x0 = e.ClipRectangle.X + TrackbarActiveArea.X + _PaddingLongitudinal + _TrackbarStartMargin;
            var x1 = x0 + _TrackbarLength;
            // y0 is the top of the thumb band, pushed down by the left margin, which on a
            // horizontal slider is the room above for ticks and labels.
            var y0 = e.ClipRectangle.Y + TrackbarActiveArea.Y + _PaddingTransversal + _TrackbarLeftMargin;
            var y1 = y0 + 2 * _ThumbMargin + Resources.thumb.Height;
            // The track is extended by overhang at both ends, so a thumb at either end still sits
            // over the track.
            var overhang = Resources.thumb.Width / 2 - 1;

            // Thumb offset in pixels, from 0 to length - 1, truncated by the cast. Example: length
            // 101, Min 0, Max 100, Value 50 gives 100 * 50 / 100 = 50.
            var cursor = (int)((decTrackbarLength - decimal.One) * (Value - MinValue) / (MaxValue - MinValue));

            var tickStep = (TickFrequency > decimal.Zero) ? TickFrequency : Increment;
			// If one tick step would span less than a pixel, ticks are spaced one pixel apart
			// instead. Example: length 101, range 1000, step 1 gives 0.101, so tickStep becomes
			// 1000 / 101 ≈ 9.9.
			if(decTrackbarLength * tickStep / (MaxValue - MinValue) < decimal.One) {
				tickStep = (MaxValue - MinValue) / decTrackbarLength;
			}

			if( TickStyle == System.Windows.Forms.TickStyle.TopLeft || TickStyle == System.Windows.Forms.TickStyle.Both ) {
				if( ShowTicksLabels ) {
					float lineX = x0;
					float line_y = y0 - _TickSpace - _TicksLabelsMaxSize.Height;
                    
					// End labels are centred over the first and last track pixels, above the
					// ticks.
					e.Graphics.DrawString(_Values[0], _TicksLabelFont, ColorBrushes.Black, lineX - _TicksLabelStartSize.Width/2f, line_y, _LabelFormatCenter);
					lineX += _TrackbarLength - 1;
					e.Graphics.DrawString(_Values[_Values.Length - 1], _TicksLabelFont, ColorBrushes.Black, lineX - _TicksLabelEndSize.Width/2f, line_y, _LabelFormatCenter);
				}

                var  tickPen = new ColorPen(_TickColor, 1);
				float line_x;
                // Ticks sit halfway into the tick space above the thumb band; the two end ticks
                // are one pixel taller.
                float line_y0 = y0 - _TickSpace / 2 - _FrameBorder;
                float line_y1 = line_y0 + 2;

                line_x = x0;
                e.Graphics.DrawLine(tickPen, line_x, line_y0 - 1, line_x, line_y1);

				// Interior ticks run from one step above MinValue to just below MaxValue, and the
				// ends are drawn separately so both are always marked. Positions use the cursor
				// formula, so ticks line up with the thumb.
				decimal tickValue = MinValue + tickStep;
				while(tickValue < MaxValue) {
					line_x = x0 + (int)((decTrackbarLength - decimal.One) * (tickValue - MinValue) / (MaxValue - MinValue));
					e.Graphics.DrawLine(tickPen, line_x, line_y0, line_x, line_y1);

					tickValue += tickStep;
				}

                line_x = x1 - 1;
                e.Graphics.DrawLine(tickPen, line_x, line_y0 - 1, line_x, line_y1);
			}

            // The track is 3 pixels thick, centred on the thumb image's height, and spans the
            // track plus overhang at each side.
            var trackRect = new RectangleF(x0 - overhang - 0.5f, y0 + _ThumbMargin + Resources.thumb.Height / 2 - 1 - 0.5f, _TrackbarLength + overhang * 2, 3);
			e.Graphics.FillRectangle(new ColorBrush(_TrackColor), trackRect.X, trackRect.Y, trackRect.Width, trackRect.Height);
			// The active part starts at the track's left edge and is cursor pixels wide.
			e.Graphics.FillRectangle(new ColorBrush(_ActiveTrackColor), trackRect.X, trackRect.Y, cursor, trackRect.Height);

            // trackRect.X + 0.5 equals x0 - overhang, and overhang + 1 is half the thumb width
            // rounded down. The thumb is therefore centred on x0 + cursor.
            var thumbPosition = new PointF(trackRect.X + 0.5f + cursor - 1, y0 + _ThumbMargin);
			if(ThumbActive) {
				e.Graphics.DrawImage(Graphics.Specifics.BitmapFromNativeImage(Resources.thumb_active), thumbPosition.X, thumbPosition.Y);
			} else {
				e.Graphics.DrawImage(Graphics.Specifics.BitmapFromNativeImage(Resources.thumb), thumbPosition.X, thumbPosition.Y);
			}

            if (TickStyle == System.Windows.Forms.TickStyle.BottomRight || TickStyle == System.Windows.Forms.TickStyle.Both) {
                var tickPen = new ColorPen(_TickColor, 1);
                var lineX = x0;
                // Lower ticks start two pixels below the thumb band.
                var lineY0 = y1 + 2;
                var lineY1 = lineY0 + 2;

                e.Graphics.DrawLine(tickPen, lineX, lineY0, lineX, lineY1 + 1);
			    decimal tickValue = MinValue + tickStep;
			    while(tickValue < MaxValue) {
				    lineX = x0 + (int)((decTrackbarLength - decimal.One) * (tickValue - MinValue) / (MaxValue - MinValue));
				    e.Graphics.DrawLine(tickPen, lineX, lineY0, lineX, lineY1);
				    tickValue += tickStep;
			    }
                lineX = x1 - 1;
                e.Graphics.DrawLine(tickPen, lineX, lineY0, lineX, lineY1 + 1);

                if (ShowTicksLabels)
                {
				    var lx = x0;
				    // Lower labels go under the lower ticks.
				    var ly = y1 + _TickSpace - 2;
				    e.Graphics.DrawString(_Values[0], _TicksLabelFont, ColorBrushes.Black, (lx - _TicksLabelStartSize.Width/2f), ly, _LabelFormatCenter);
				    lx += _TrackbarLength - 1;
				    e.Graphics.DrawString(_Values[_Values.Length - 1], _TicksLabelFont, ColorBrushes.Black, (lx - _TicksLabelEndSize.Width/2f), ly, _LabelFormatCenter);
			    }
            }
		}
		
		/// <summary>
		/// Invoked from 'OnPaint', paints thumb control and if set, ticks,
		/// for vertical sliders.
		/// </summary>
		private void PaintVerticalSlider(PaintEventOptions e)
		{
			var decTrackbarLength = (decimal)(_TrackbarLength);
            // The top of the track takes the end margin because MaxValue is drawn at the top; y1
            // is the bottom end.
            var y0 = e.ClipRectangle.Top + (int)TrackbarActiveArea.Y + _PaddingLongitudinal + _TrackbarEndMargin;
			var y1 = y0 + _TrackbarLength;
            var x0 = e.ClipRectangle.X + (int)TrackbarActiveArea.X + _PaddingTransversal + _TrackbarLeftMargin;
			var x1 = x0 + 2 * _ThumbMargin + Resources.thumb.Width;
			var overhang = Resources.thumb.Height / 2 - 1;

			// Measured down from the top, so MaxValue gives 0 and MinValue gives length - 1.
			var cursor = (int) ( (decTrackbarLength - decimal.One) * (decimal.One - (Value - MinValue) / (MaxValue - MinValue)) );

			var tickStep = ( TickFrequency > decimal.Zero ) ? TickFrequency : Increment;
			if(decTrackbarLength * tickStep / (MaxValue - MinValue) < decimal.One) {
				tickStep = (MaxValue - MinValue) / decTrackbarLength;
			}

			if( TickStyle == System.Windows.Forms.TickStyle.TopLeft || TickStyle == System.Windows.Forms.TickStyle.Both ) {
				if( ShowTicksLabels ) {
					float lineX = x0 - _TickSpace;
					// Each end label is vertically centred on its track end: first at the bottom,
					// then moved up by length - 1 for the MaxValue label. Its right edge is placed
					// _TickSpace left of the thumb band.
					float lineY = y1 - _TicksLabelsMaxSize.Height / 2 - 2;
					
					e.Graphics.DrawString(_Values[0], _TicksLabelFont, ColorBrushes.Black, lineX - _TicksLabelStartSize.Width, lineY, _LabelFormatRight);
					lineY -= _TrackbarLength - 1;
					e.Graphics.DrawString(_Values[_Values.Length - 1], _TicksLabelFont, ColorBrushes.Black, lineX - _TicksLabelEndSize.Width, lineY, _LabelFormatRight);
				}
				
                var tickPen = new ColorPen(_TickColor, 1);
				float line_x0 = x0 - _TickSpace / 2 - _FrameBorder;
				float line_x1 = line_x0 + 2;
				float line_y;

				line_y = y1 - 1;
				e.Graphics.DrawLine(tickPen, line_x0 - 1, line_y, line_x1, line_y);

				decimal tickValue = MinValue + tickStep;
				while(tickValue < MaxValue) {
					// Interior ticks are measured up from the bottom track pixel y1 - 1.
					line_y = y1 - 1 - (int)( (decTrackbarLength - decimal.One) * (tickValue - MinValue) / (MaxValue - MinValue) );
					e.Graphics.DrawLine(tickPen, line_x0, line_y, line_x1, line_y);

					tickValue += tickStep;
				}

				line_y = y0;
				e.Graphics.DrawLine(tickPen, line_x0 - 1, line_y, line_x1, line_y);
			}

            // The vertical track is 3 pixels wide and centred on the thumb image's width.
            var trackRect = new RectangleF(x0 + _ThumbMargin + (Resources.thumb.Width / 2) - 1 - 0.5f, y0 - overhang - 0.5f, 3, _TrackbarLength + overhang * 2);
			e.Graphics.FillRectangle(new ColorBrush(_TrackColor), trackRect.X, trackRect.Y, trackRect.Width, trackRect.Height);
			// The active part fills from the thumb down to the bottom of the track, the MinValue end.
			e.Graphics.FillRectangle(new ColorBrush(_ActiveTrackColor), trackRect.X, trackRect.Y + cursor, trackRect.Width, trackRect.Height - cursor);

            // Same centring as the horizontal thumb, along y: the thumb is centred on y0 + cursor.
            var thumbPosition = new PointF(x0 + _ThumbMargin, trackRect.Y + 0.5f + cursor - 1);
			if(ThumbActive) {
				e.Graphics.DrawImage(Graphics.Specifics.BitmapFromNativeImage(Resources.thumb_active), thumbPosition.X, thumbPosition.Y);
			} else {
				e.Graphics.DrawImage(Graphics.Specifics.BitmapFromNativeImage(Resources.thumb), thumbPosition.X, thumbPosition.Y);
			}

            if( TickStyle == System.Windows.Forms.TickStyle.BottomRight || TickStyle == System.Windows.Forms.TickStyle.Both ) {
				var tickPen = new ColorPen(_TickColor, 1);
				// Right-hand ticks start _PaddingTransversal past the thumb band.
				var line_x0 = x1 + _PaddingTransversal;
				var line_x1 = line_x0 + 2;
				float line_y;

				line_y = y1 - 1;
				e.Graphics.DrawLine(tickPen, line_x0, line_y, line_x1 + 1, line_y);
				decimal tickValue = MinValue + tickStep;
				while(tickValue < MaxValue) {
					line_y = y1 - 1 - (int)( (decTrackbarLength - decimal.One) * (tickValue - MinValue) / (MaxValue - MinValue) );
					e.Graphics.DrawLine(tickPen, line_x0, line_y, line_x1, line_y);

					tickValue += tickStep;
				}

				line_y = y0;
				e.Graphics.DrawLine(tickPen, line_x0, line_y, line_x1 + 1, line_y);

				if (ShowTicksLabels)
                {
                    // Right-hand labels are left-aligned, _TickSpace past the thumb band.
                    var lx = x1 + _TickSpace;
                    var ly = y1 - _TicksLabelsMaxSize.Height / 2 - 2;
                    e.Graphics.DrawString(_Values[0], _TicksLabelFont, ColorBrushes.Black, lx, ly, _LabelFormatLeft);
                    ly -= _TrackbarLength - 1;
                    e.Graphics.DrawString(_Values[_Values.Length - 1], _TicksLabelFont, ColorBrushes.Black, lx, ly, _LabelFormatLeft);
                }
			}
		}
		#endregion
		#region [Evaluation]

		/// <summary>
		/// Fixes the size across the track at the minimum and keeps the size along the track at or
		/// above the minimum. It then derives the active area and the track length from the result.
		/// </summary>
		protected override void Resize() 
		{
		    int w = Size.Width;
		    int h = Size.Height;
		    int size = 0;

			if( Orientation == System.Windows.Forms.Orientation.Vertical ) {
				w = _MinWidth;
				h = Math.Max(h, _MinHeight);

				size = h;
			} else {
				w = Math.Max(w, _MinWidth);
				h = _MinHeight;

				size = w;
			}

			TrackbarActiveArea = new RectangleF( TrackbarActiveArea.Location, new SizeF(w - _GlobalFrameSize, h - _GlobalFrameSize) );
			// At minimum width, _MinWidth = start + 101 + end + 28, so this yields exactly
			// _MinTrackbarLength, 101.
			_TrackbarLength = size - _GlobalEmptyLongitudinal - _TrackbarStartMargin - _TrackbarEndMargin;

			// The size is assigned before base.Resize runs.
			Size = new Size(w, h);

			base.Resize();
		}
		
		public override void OnEvaluation(Store store)
		{
		}

		/// <summary>
		/// Points outside TrackbarActiveArea leave Value unchanged but still trigger a repaint.
		/// </summary>
		public void UpdateValueOnMouseLocation(Point MouseLocation)
		{
			if ( TrackbarActiveArea.Contains(MouseLocation) ) {
				decimal value = 0;
				bool isChanged = false;

				if( Orientation == System.Windows.Forms.Orientation.Vertical ) {
				    // Points beyond either track end set the end value directly, without snapping.
				    if ( MouseLocation.Y < TrackbarActiveArea.Top + _PaddingLongitudinal + _TrackbarEndMargin )
				    {
					    Value = MaxValue;
				    }
				    else if ( MouseLocation.Y > TrackbarActiveArea.Bottom - _PaddingLongitudinal - _TrackbarStartMargin )
				    {
					    Value = MinValue;
				    }
				    else
				    {
					    // Measured up from the bottom edge of the area, because MinValue is at the
					    // bottom.
					    value = MinValue + (MaxValue - MinValue) * ((decimal)TrackbarActiveArea.Bottom - MouseLocation.Y - _PaddingLongitudinal - _TrackbarStartMargin + 1) / _TrackbarLength;
					    isChanged = true;
				    }
                } else {
                    if ( MouseLocation.X < TrackbarActiveArea.Left + _PaddingLongitudinal + _TrackbarStartMargin ) {
				        Value = MinValue;
				    } else if ( MouseLocation.X > TrackbarActiveArea.Right - _PaddingLongitudinal - _TrackbarEndMargin ) {
				        Value = MaxValue;
				    } else {
					    // Example: Min 0, Max 100, length 101, and a point 51 pixels past Left +
					    // padding + start margin. This gives 100 * 50 / 101 ≈ 49.5, which then
					    // snaps to 50.
					    value = MinValue + (MaxValue - MinValue) * (MouseLocation.X - (decimal)TrackbarActiveArea.Left - _PaddingLongitudinal - _TrackbarStartMargin - 1) / _TrackbarLength;
					    isChanged = true;
				    }
			    }

				if( isChanged)
				{
					Value = value;
					if(value >= MaxValue) {
						Value = MaxValue;
					} else if( value <= MinValue) {
						Value = MinValue;
					} else {
						// Example: Min 0, Max 10, Increment 3; (10 - 0) % 3 = 1, so values above 9.5
						// go to 10. When Increment divides the range, the remainder is 0 and this
						// branch cannot apply because value is below MaxValue here.
						if(value > MaxValue - ((MaxValue - MinValue)%Increment)/2) { // remainder is half bigger than increment
							Value = MaxValue;
						} else {
                            // Math.Round on decimal rounds half to even by default: 1.5 steps
                            // gives 2, and 2.5 steps also gives 2.
                            Value = MinValue + Math.Round((value - MinValue) / Increment) * Increment;
						}
					}
				}
			}
			
			Invalidate();
		}

		/// <summary>
		/// Computes all four margins and the minimum size from the tick style, orientation and
		/// label sizes, so _Values must already be current. With resize false, the margins are
		/// stored but the region keeps its size.
		/// </summary>
		public void UpdateSizes(bool resize = true) {
			int startMargin = 0;
			int endMargin = 0;
			int leftMargin = 0;
			int rightMargin = 0;

			// Each side that carries ticks reserves _TickSpace across the track.
			if(TickStyle != System.Windows.Forms.TickStyle.None) {
				CalculateTicksLabelsSize();
				if( TickStyle == System.Windows.Forms.TickStyle.BottomRight ) {
					rightMargin = _TickSpace;
				} else if( TickStyle == System.Windows.Forms.TickStyle.TopLeft ) {
					leftMargin = _TickSpace;
				} else {
					leftMargin = _TickSpace;
					rightMargin = _TickSpace;
				}
			}

			if( Orientation == System.Windows.Forms.Orientation.Vertical ) {
				if(TickStyle != System.Windows.Forms.TickStyle.None && ShowTicksLabels) {
					// Half of the larger of the thumb band and label height, in integer division,
					// so an end label centred on a track end stays inside.
					endMargin = Math.Max(2*_ThumbMargin + Resources.thumb.Height, _TicksLabelsMaxSize.Height) / 2;
					if( TickStyle == System.Windows.Forms.TickStyle.BottomRight ) {
						rightMargin += _TicksLabelsMaxSize.Width;
					} else if( TickStyle == System.Windows.Forms.TickStyle.TopLeft ) {
						leftMargin += _TicksLabelsMaxSize.Width;
					} else {
						leftMargin += _TicksLabelsMaxSize.Width;
						rightMargin += _TicksLabelsMaxSize.Width;
					}
				} else {
					endMargin = _ThumbMargin + Resources.thumb.Height / 2;
				}
				// Both ends get the same margin; the thumb label below then adds its height to the
				// start (bottom) margin.
				startMargin = endMargin;

				if(ShowThumbLabel) {
					CalculateThumbLabelMaxSize();
					// If the label box is wider than the thumb band, each side gets half of the
					// excess. Example: label 50, band 20 gives 15.
					var hmargins = Math.Max(0, Math.Round((_ThumbLabelMaxSize.Width - (2 * _ThumbMargin + Resources.thumb.Width))/2.0));
					leftMargin = (int)Math.Max(leftMargin, hmargins);
					rightMargin = (int)Math.Max(rightMargin, hmargins);
					startMargin += _ThumbLabelMaxSize.Height;
				}

				_MinWidth = leftMargin + 2*_ThumbMargin + Resources.thumb.Width + rightMargin + _GlobalEmptyTransversal;
				_MinHeight = startMargin + _MinTrackbarLength + endMargin + _GlobalEmptyLongitudinal;
			} else {

				if(ShowThumbLabel) {
					CalculateThumbLabelMaxSize();
					// The thumb label sits below the track, so its height goes into the lower
					// (right) band.
					rightMargin += _ThumbLabelMaxSize.Height;
				}

				if(TickStyle != System.Windows.Forms.TickStyle.None && ShowTicksLabels) {
					// End labels are centred on the track ends, so each end needs half the wider
					// of label and thumb band.
					endMargin = Math.Max(2*_ThumbMargin + Resources.thumb.Width, _TicksLabelsMaxSize.Width) / 2;
					if( TickStyle == System.Windows.Forms.TickStyle.BottomRight ) {
						rightMargin += _TicksLabelsMaxSize.Height;
					} else if( TickStyle == System.Windows.Forms.TickStyle.TopLeft ) {
						leftMargin += _TicksLabelsMaxSize.Height;
					} else {
						leftMargin += _TicksLabelsMaxSize.Height;
						rightMargin += _TicksLabelsMaxSize.Height;
					}
				} else {
					endMargin = _ThumbMargin + Resources.thumb.Width / 2;
				}

				startMargin = endMargin;

				// The minimum width includes a 101-pixel track, which Resize turns back into
				// _TrackbarLength.
				_MinWidth = startMargin + _MinTrackbarLength + endMargin + _GlobalEmptyLongitudinal;
				_MinHeight = leftMargin + 2*_ThumbMargin + Resources.thumb.Height + rightMargin + _GlobalEmptyTransversal;
			}

			_TrackbarStartMargin = startMargin;
			_TrackbarEndMargin = endMargin;
			_TrackbarLeftMargin = leftMargin;
			_TrackbarRightMargin = rightMargin;

			if ( resize ) {
				Resize();
			}
		}

		#endregion
		#region [Aux]
		
		
		/// <summary>
		/// Example: Min 0, Max 100, Increment 1, DecimalPlaces 0 gives "0" to "19", then "100". The
		/// loop stops after at most 20 steps. A zero or negative Increment, or MaxValue not above
		/// MinValue, leaves only MaxValue, so the list is never empty.
		/// </summary>
		internal void UpdateValuesList()
		{
		    var values = new List<string>();

			for(var v = MinValue; v < Math.Min(MaxValue, MinValue + _GlobalEmptyTransversal * Increment); v += Increment)
			{
				// The "N" format adds group separators, for example 1234.5 with two places
				// becomes "1,234.50", or "1 234,50" when the session decimal symbol is a comma.
				values.Add(v.ToString("N" + DecimalPlaces.ToString(), LabelNumberFormat));
			}
				values.Add(MaxValue.ToString("N" + DecimalPlaces.ToString(), LabelNumberFormat));

			_Values = values.ToArray();
		}
		
        /// <summary>
        /// Measures every entry in the thumb font on a scratch 1×1 bitmap. The width is the widest
        /// entry plus _TickSpace; the height is the first entry's height.
        /// </summary>
        internal void CalculateThumbLabelMaxSize()
        {
            var maxWidth = 0f;
            var maxHeight = 0f;
            
			using (var graphics = Graphics.Specifics.GraphicsFromBitmap(Graphics.Specifics.CreateBitmap(1, 1)))
			{
				for(var i = 0; i < _Values.Length; ++i)
				{
                    var labelSize = graphics.MeasureString(_Values[i], _ThumbLabelFont);
					maxWidth = Math.Max(maxWidth, labelSize.Width);
					if(i == 0)
						maxHeight = labelSize.Height;
				}
			}
			_ThumbLabelMaxSize = new Size((int)maxWidth + _TickSpace, (int)maxHeight);
		}

		/// <summary>
		/// Stores the measured size of one string, which OnPaint uses to centre the thumb label
		/// text.
		/// </summary>
		internal void CalculateThumbLabelSize(string value)
		{
			using (var graphics = Graphics.Specifics.GraphicsFromBitmap(Graphics.Specifics.CreateBitmap(1, 1)))
			{
				_ThumbLabelSize = graphics.MeasureString(value, _ThumbLabelFont);
			}
		}

		/// <summary>
		/// Measures only the first and last entries, the ones drawn as tick labels. The width is
		/// the wider of the two plus 5; the height is the first entry's height.
		/// </summary>
		internal void CalculateTicksLabelsSize()
		{
            var maxWidth = 0f;
            var maxHeight = 0f;
            
			using (var graphics = Graphics.Specifics.GraphicsFromBitmap(Graphics.Specifics.CreateBitmap(1, 1)))
			{
				_TicksLabelStartSize = graphics.MeasureString(_Values[0], _TicksLabelFont);
				_TicksLabelEndSize = graphics.MeasureString(_Values[_Values.Length - 1], _TicksLabelFont);
				maxWidth = Math.Max(_TicksLabelStartSize.Width, _TicksLabelEndSize.Width);
				maxHeight = _TicksLabelStartSize.Height;
			}
			_TicksLabelsMaxSize = new Size((int)maxWidth + 5, (int)maxHeight);
		}
		#endregion
	}
}
