/*
 * Records a slider region's settings, current value and canvas size so they can be put back later.
 * The constructor copies each setting from the region. Apply writes them back, rebuilds the canvas
 * label list, then either re-evaluates (if the value differs) or only recomputes sizes, and calls
 * the base step last. Equals compares every captured field before deferring to the base
 * comparison.
 */
using System;

using SMath.Manager;
using SMath.Controls;
using SMath.Math;


namespace SliderRegion
{
    public class SliderHistoryStep : HistoryStepBase
    {
        string SettingsVariable;
        int DecimalPlaces;
        decimal Value, MaxValue, MinValue, Increment;
        System.Windows.Forms.TickStyle TickStyle;
        decimal TickFrequency;
        System.Drawing.Size CanvSize;

        System.Windows.Forms.Orientation Orientation;
        bool IsLocked, ShowThumbLabel, ShowTicksLabels;

        /// <summary>
        /// The fields hold the region's state as it was at construction, so later edits to the
        /// region do not alter this step.
        /// </summary>
        public SliderHistoryStep(SliderRegion region)
            : base(region)
        {
            SettingsVariable = region.SettingsVariable;
            DecimalPlaces = region.DecimalPlaces;
            Value = region.Value;
            MaxValue = region.MaxValue; MinValue = region.MinValue; Increment = region.Increment;
            TickStyle = region.TickStyle; TickFrequency = region.TickFrequency;
            CanvSize = region.CanvSize;

            Orientation = region.Orientation;
            IsLocked = region.IsLocked;
            ShowThumbLabel = region.ShowThumbLabel;
            ShowTicksLabels = region.ShowTicksLabels;
        }

        public override void Apply(RegionBase region)
        {
            var reg = region as SliderRegion;
            reg.DecimalPlaces = DecimalPlaces;
            reg.SettingsVariable = SettingsVariable;
            reg.MaxValue = MaxValue; reg.MinValue = MinValue; reg.Increment = Increment;
            reg.TickStyle = TickStyle; reg.TickFrequency = TickFrequency;
            reg.Orientation = Orientation;
            reg.IsLocked = IsLocked;
            reg.ShowThumbLabel = ShowThumbLabel;
            reg.ShowTicksLabels = ShowTicksLabels;
            reg.GetCanvas().Size = CanvSize;
            // The canvas' list of labels must follow the restored range and step.
            reg.GetCanvas().UpdateValuesList();

            // The calculation runs again only when the restored value differs from the current
            // one. Undoing a display-only change, such as toggling ShowThumbLabel, just refreshes
            // the layout.
            if (reg.Value != Value)
            {
                reg.Value = Value;
                reg.CallEvaluation();
            }
            else
            {
                reg.UpdateSizes();
            }
            // The base step is applied after all slider-specific state is in place.
            base.Apply(region);
        }

        public override bool Equals(object obj)
        {
            var h = obj as SliderHistoryStep;
            if (h == null)
                return false;
            // A difference in any one of the thirteen captured fields makes the steps unequal.
            // Only when all of them match does the base comparison decide.
            if (h.SettingsVariable != SettingsVariable ||
                h.DecimalPlaces != DecimalPlaces ||
                h.Value != Value ||
                h.MaxValue != MaxValue ||
                h.MinValue != MinValue ||
                h.Increment != Increment ||
                h.TickStyle != TickStyle ||
                h.TickFrequency != TickFrequency ||
                h.CanvSize != CanvSize ||
                h.Orientation != Orientation ||
                h.IsLocked != IsLocked ||
                h.ShowThumbLabel != ShowThumbLabel ||
                ShowTicksLabels != h.ShowTicksLabels)

                return false;

            return base.Equals(obj);
        }


        public override int GetHashCode()
        {
            // The hash uses only base state. This stays consistent because Equals also requires
            // base equality.
            return base.GetHashCode();
        }
    }
}
