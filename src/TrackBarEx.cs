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

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Right)
                Step(1);
            else if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Left)
                Step(-1);
            else
            {
                base.OnKeyDown(e);
                return;
            }
            e.Handled = true;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            Step(Math.Sign(e.Delta));
            base.OnMouseWheel(e);
        }

        private void Step(int direction)
        {
            Value = Math.Max(Minimum, Math.Min(Maximum, Value + direction * Increment));
        }
    }
}
