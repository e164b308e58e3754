/*
 * Pins down the slider rules that the job tests rely on. These are which settings-list entries are
 * accepted or rejected, which definition of the list counts, locking and snapping of a listed
 * value, how mouse positions map to values, the labels' number format, and the minimum layout
 * sizes. Most tests build a settings list in a MathRegion above the slider and evaluate the
 * document before reading the slider's properties.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static SliderRegion.Tests.Worksheet;

namespace SliderRegion.Tests
{
    /// <summary>The rules and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        private readonly Worksheet sheet = new Worksheet();

        /// <summary>
        /// Puts the list at top 20, above the slider at 60, then names it in the slider and
        /// evaluates once.
        /// </summary>
        private SliderRegion SliderWithList(string items)
        {
            sheet.AddMath("s:=mat(" + items + ")", 20);
            var slider = sheet.InsertSlider("x");
            slider.SettingsVariable = "s";
            sheet.Document.Evaluate();
            return slider;
        }

        [Theory]
        [InlineData("\"speed\"≡1,3,1", null)]
        [InlineData("\"max\"≡5,\"maximum\"≡6,4,1", null)]
        [InlineData("\"max\"≡undefined,3,1", null)]
        [InlineData("\"max\"≡0,\"min\"≡0,4,1", "Maximum value must be greater than the minimum value")]
        [InlineData("\"increment\"≡0,3,1", "Increment value must be greater than or equal to 1e-15")]
        [InlineData("\"tick frequency\"≡-1,3,1", "Tick frequency cannot be negative")]
        [InlineData("\"scale\"≡10,3,1", "Scale factor is obsolete, please update canvas' settings using directly the expected values")]
        public void SettingsListIsRejected(string items, string error)
        {
            var slider = SliderWithList(items);

            Assert.Equal(error, slider.ErrorText);
            // Whether or not an error is reported, a rejected list leaves all four settings at
            // their defaults 0, 100, 1 and 0.
            Assert.Equal(new[] { 0m, 100m, 1m, 0m }, new[] { slider.MinValue, slider.MaxValue, slider.Increment, slider.TickFrequency });
        }

        [Fact]
        public void LatestDefinitionOfTheListWins()
        {
            sheet.AddMath("s:=mat(\"max\"≡5,3,1)", 10);
            var later = sheet.AddMath("s:=mat(\"max\"≡8,3,1)", 20);
            var slider = sheet.InsertSlider("x");
            slider.SettingsVariable = "s";
            sheet.Document.Evaluate();
            // Of the two lists named s, the one at top 20 sets the maximum 8.
            Assert.Equal(8, slider.MaxValue);

            // A later plain definition hides the earlier list.
            later.Text = "s:=2*4";
            // This set maximum must survive the evaluation, so no list is read once s is a plain
            // number.
            slider.MaxValue = 50;
            sheet.Document.Evaluate();

            Assert.Equal(50, slider.MaxValue);
        }

        [Fact]
        public void LockedValueSnapsToTheGridAndHoldsTheSlider()
        {
            var slider = SliderWithList("\"increment\"≡0.5,\"value\"≡1.3,4,1");
            Assert.True(slider.IsLocked);
            // 1.3 is 2.6 steps of 0.5 above 0, and the nearer grid point is 1.5. A listed value
            // also locks the slider.
            Assert.Equal(1.5m, slider.Value);

            slider.Focused = true;
            slider.OnMouseDown(At(100, 20));
            slider.OnMouseUp(At(100, 20));
            slider.UpdateOnMouseWheel(1);
            // Neither the press and release nor a wheel step moves a locked value.
            Assert.Equal(1.5m, slider.Value);

            ((SMath.Controls.MathRegion)sheet.Document.Regions[0]).Text = "s:=mat(\"max\"≡1,\"value\"≡99,4,1)";
            sheet.Document.Evaluate();
            // A listed value above the listed maximum 1 is clamped to 1.
            Assert.Equal(1, slider.Value);

            ((SMath.Controls.MathRegion)sheet.Document.Regions[0]).Text = "s:=mat(\"max\"≡1,3,1)";
            sheet.Document.Evaluate();
            // A list without a value unlocks the slider again.
            Assert.False(slider.IsLocked);
        }

        [Fact]
        public void MouseMapsOntoTheTrackEndsAndAnOffGridMaximum()
        {
            var canvas = sheet.InsertSlider("x").GetCanvas();
            canvas.MaxValue = 10;
            canvas.Increment = 3;

            // The default track runs from x = 25 for 101 pixels.
            canvas.UpdateValueOnMouseLocation(new Point(130, 20));
            Assert.Equal(10, canvas.Value);
            canvas.UpdateValueOnMouseLocation(new Point(20, 20));
            Assert.Equal(0, canvas.Value);
            canvas.UpdateValueOnMouseLocation(new Point(120, 20));
            // At 120 the reading falls nearer 9 than the off-grid 10, and two pixels on it falls
            // nearer 10, so the short last step still snaps to its nearer end.
            Assert.Equal(9, canvas.Value);
            canvas.UpdateValueOnMouseLocation(new Point(122, 20));
            Assert.Equal(10, canvas.Value);
            // From 1 in steps of 5 the last step is 6 and 4 is left over, so 9.4 goes to 10, not 11.
            canvas.MinValue = 1;
            canvas.Increment = 5;
            canvas.UpdateValueOnMouseLocation(new Point(120, 20));
            Assert.Equal(10, canvas.Value);

            canvas.Orientation = Orientation.Vertical;
            canvas.UpdateSizes();
            canvas.UpdateValueOnMouseLocation(new Point(20, 20));
            // Vertically the top end is the maximum and the bottom end the minimum.
            Assert.Equal(10, canvas.Value);
            canvas.UpdateValueOnMouseLocation(new Point(20, 130));
            Assert.Equal(1, canvas.Value);
        }

        [Fact]
        public void LabelsKeepTheDecimalCommaApartFromTheGroups()
        {
            sheet.Document.SessionProfile.DecimalSymbol = ',';
            var canvas = SliderWithList("\"max\"≡2500,\"increment\"≡1000,4,1").GetCanvas();

            // The label texts are read from the canvas's private _Values field by reflection.
            var labels = typeof(SliderCanvas).GetField("_Values", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(canvas);

            // With a decimal comma the groups are split by spaces, and the off-grid maximum 2500
            // still gets a label.
            Assert.Equal(new[] { "0", "1 000", "2 000", "2 500" }, labels);
        }

        [Theory]
        [InlineData(Orientation.Horizontal, TickStyle.None, 1, 149, 40)]
        [InlineData(Orientation.Horizontal, TickStyle.TopLeft, 300, 300, 50)]
        [InlineData(Orientation.Horizontal, TickStyle.Both, 300, 300, 60)]
        [InlineData(Orientation.Vertical, TickStyle.None, 1, 40, 149)]
        [InlineData(Orientation.Vertical, TickStyle.BottomRight, 300, 50, 300)]
        public void LayoutKeepsTheMinimumSize(Orientation orientation, TickStyle tickStyle, int size, int width, int height)
        {
            var slider = sheet.InsertSlider("x");
            slider.Orientation = orientation;
            slider.TickStyle = tickStyle;
            slider.CanvSize = new Size(size, size);

            slider.UpdateSizes();

            // A size of 1 grows to the minimum 149 by 40, while a length of 300 is kept. The
            // thickness is fixed by the tick style at 40, 50 with one tick side, or 60 with both.
            Assert.Equal(new Size(width, height), slider.CanvSize);
        }
    }
}
