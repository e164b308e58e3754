/*
 * Routes the four arrow keys and the wheel through Step: IsInputKey keeps the arrows from being
 * used for focus navigation, so OnKeyDown gets them and handles them itself instead of the base
 * TrackBar.
 */
using System;
using System.Windows.Forms;

namespace SliderRegion.Controls
{
    /// <summary>
    /// A TrackBar whose arrow keys and mouse wheel move its Value by Increment, kept within
    /// Minimum..Maximum.
    /// </summary>
    public class TrackBarEx : TrackBar
    {
        public int Increment { get; set; }

        protected override bool IsInputKey(Keys keyData)
        {
            return Direction(keyData) != 0 || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (Direction(e.KeyData) == 0)
            {
                base.OnKeyDown(e);
                return;
            }
            Step(Direction(e.KeyData));
            e.Handled = true;
        }

        private static int Direction(Keys key)
        {
            // Compares the whole key data, so an arrow pressed with a modifier gives 0 and falls
            // to the base handling.
            return key == Keys.Up || key == Keys.Right ? 1 : key == Keys.Down || key == Keys.Left ? -1 : 0;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            Step(Math.Sign(e.Delta));
            base.OnMouseWheel(e);
        }

        private void Step(int direction)
        {
            // With Value 8, Increment 5 and Maximum 10, Min(10, 13) clamps the result to 10.
            Value = Math.Max(Minimum, Math.Min(Maximum, Value + direction * Increment));
        }
    }
}
