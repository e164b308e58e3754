/*
 * Drives each user-facing slider job end to end on a fresh Worksheet: naming, dragging, stepping,
 * the settings dialog and settings lists, save and reopen, undo and redo, cloning, the viewer
 * track bar and pasting. Each test feeds the region the inputs the program would send, such as key
 * presses, mouse events, dialog clicks and evaluations. It then reads back the region's properties
 * and the text of a MathRegion that shows x. The slider's own value and the displayed x can differ
 * until an evaluation runs, so tests check both.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SMath.Controls;
using Xunit;
using static SliderRegion.Tests.Worksheet;

namespace SliderRegion.Tests
{
    /// <summary>One test a job, through the plug-in as the program joins it.</summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit builds a new JobTests for every test, so each test gets its own document and
        /// plug-in and nothing carries over.
        /// </summary>
        private readonly Worksheet sheet = new Worksheet();

        [Fact]
        public void NamedSliderDefinesItsVariable()
        {
            // Without a name the slider's term stays a placeholder, so evaluating with a value set
            // reports a syntax error and defines nothing.
            var slider = sheet.InsertSlider();
            var display = sheet.AddMath("x=", 140);
            slider.Value = 42;
            sheet.Document.Evaluate();
            Assert.Equal("SyntaxError", slider.ErrorText);

            // Typing the name alone is enough: the test expects the error cleared and x shown
            // without another Evaluate call.
            Type(slider, "x");

            Assert.Null(slider.ErrorText);
            Assert.Equal("x=42", display.DisplayText);
        }

        [Fact]
        public void PressAndDragSetTheSnappedValueAndTheReleaseEvaluates()
        {
            var display = sheet.AddMath("x=", 140);
            var slider = sheet.InsertSlider("x");
            slider.Increment = 5;

            // The default track starts 25 pixels in and is 101 pixels long, over 0..100.
            slider.OnMouseDown(At(60, 20));
            // A press at x = 60 lies 35 pixels along the track, which reads as 35 on 0..100; 35 is
            // a multiple of the increment 5, so it stays.
            Assert.Equal(35, slider.Value);
            slider.OnMouseMove(At(130, 50));
            // x = 130 is past the track's last pixel at 125, so the value is held at the maximum
            // 100.
            Assert.Equal(100, slider.Value);
            // Dragging changes only the slider's value; the worksheet still shows the value from
            // before the press.
            Assert.Equal("x=0", display.DisplayText);

            slider.OnMouseUp(At(130, 50));

            // The release starts the evaluation that carries 100 into the display.
            Assert.Equal("x=100", display.DisplayText);
        }

        [Fact]
        public void WheelAndKeysStepByTheIncrementWithinTheLimits()
        {
            var slider = sheet.InsertSlider("x");
            var display = sheet.AddMath("x=", 140);
            slider.MaxValue = 10;
            slider.Increment = 3;
            // 10 is the maximum but lies off the grid 0, 3, 6, 9, so the steps below show how the
            // off-grid end is treated.
            slider.Value = 10;
            slider.Focused = true;
            Thread evaluatedOn = null;
            sheet.Document.Evaluated += () => evaluatedOn = Thread.CurrentThread;

            // One step down from the off-grid 10 lands on the grid point 9, not on 7.
            Type(slider, "-");
            Assert.Equal(9, slider.Value);
            // A wheel delta of 120 is one step up; from 9 the next grid point 12 is past the
            // maximum, so the value stops at 10.
            Assert.True(slider.OnMouseWheel(At(0, 0), 120));
            Assert.Equal(10, slider.Value);
            // A pending step keeps the thumb active and holds a drag off until the evaluation.
            Assert.Equal(SliderRegion.ControlEvents.MouseWheelIncrease, slider.ControlEvent);
            slider.OnMouseMove(At(30, 20));
            Assert.Equal(10, slider.Value);
            // Four steps down go 9, 6, 3, 0, and the pending event becomes a decrease.
            Type(slider, "----");
            Assert.Equal(0, slider.Value);
            Assert.Equal(SliderRegion.ControlEvents.MouseWheelDecrease, slider.ControlEvent);

            // The pause ends on this thread's message loop, as on the window's.
            Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return display.DisplayText == "x=0"; }, 3000));
            // Once the evaluation has run, the pending event is cleared, and the Evaluated handler
            // shows that it ran on the test thread.
            Assert.Equal(SliderRegion.ControlEvents.None, slider.ControlEvent);
            Assert.Same(Thread.CurrentThread, evaluatedOn);
        }

        [Fact]
        public void SettingsDialogAppliesItsFieldsOrLeavesTheSliderAsItWas()
        {
            var slider = sheet.InsertSlider("x");
            var size = slider.CanvSize;

            WithDialog(slider.SettingsDialog, form =>
            {
                // An empty maximum is refused: OK leaves the dialog open with a message, and
                // nothing is applied yet.
                Field<TextBox>(form, "maximum").Text = "";
                Click(form, "ok");
                Assert.True(form.Visible);
                Assert.Equal("Maximum must be a number", Field<Label>(form, "message").Text);
                Field<TextBox>(form, "maximum").Text = "20";
                // 50 is over the new maximum 20, so after OK the value is expected to be clamped
                // to 20.
                Field<TextBox>(form, "value").Text = "50";
                Field<ComboBox>(form, "orientation").SelectedIndex = 1;
                Click(form, "ok");
            });
            Assert.Equal(20, slider.MaxValue);
            Assert.Equal(20, slider.Value);
            Assert.Equal(Orientation.Vertical, slider.Orientation);
            // Turning to vertical swaps the canvas: its old width becomes its height.
            Assert.Equal(size.Width, slider.CanvSize.Height);

            WithDialog(slider.SettingsDialog, form =>
            {
                // Cancel discards this maximum, so the slider keeps the 20 from the first dialog.
                Field<TextBox>(form, "maximum").Text = "50";
                ((Button)form.CancelButton).PerformClick();
            });
            Assert.Equal(20, slider.MaxValue);
        }

        [Fact]
        public void SettingsListSetsTheSlider()
        {
            // The list mixes key spellings such as max, Minimum and initial value, and the test
            // expects every key to be read. The initial 7 is off the grid -10, -8, ..., 8 set by
            // minimum and increment, and the test expects 6.
            sheet.AddMath("s:=mat(\"max\"≡20,\"Minimum\"≡-10,\"increment\"≡2,\"orientation\"≡\"vertical\",\"tick position\"≡\"Bottom/Right\",\"initial value\"≡7,6,1)", 20);
            var slider = sheet.InsertSlider("x");
            slider.SettingsVariable = "s";

            sheet.Document.Evaluate();

            Assert.Equal(new[] { -10m, 20m, 2m }, new[] { slider.MinValue, slider.MaxValue, slider.Increment });
            Assert.Equal(Orientation.Vertical, slider.Orientation);
            Assert.Equal(TickStyle.BottomRight, slider.TickStyle);
            Assert.Equal(6, slider.Value);
            // The initial value applies once: a value the user set afterwards stays.
            slider.Value = 12;
            sheet.Document.Evaluate();
            Assert.Equal(12, slider.Value);
        }

        [Fact]
        public void SavedSliderOpensTheSame()
        {
            var slider = sheet.InsertSlider("x");
            WithDialog(slider.SettingsDialog, form =>
            {
                Field<TextBox>(form, "settingsVariable").Text = "s";
                Field<TextBox>(form, "minimum").Text = "-5";
                Field<TextBox>(form, "value").Text = "7";
                Field<TextBox>(form, "increment").Text = "0.5";
                Field<NumericUpDown>(form, "decimalPlaces").Value = 1;
                Field<ComboBox>(form, "tickPosition").SelectedIndex = 3;
                Field<CheckBox>(form, "showTicksLabels").Checked = true;
                Click(form, "ok");
            });
            string path = Path.GetTempFileName();

            // Save and Load both take the plug-in, which writes and reads the slider region.
            sheet.Document.Save(path, sheet.Plugin);
            var opened = new Document();
            opened.Load(path, sheet.Plugin);
            File.Delete(path);

            var copy = (SliderRegion)opened.Regions.Single();
            Assert.Equal("x", copy.Terms[0].Text);
            // Settings left untouched come back as defaults, such as the maximum 100; tick
            // position index 3 reads back as TickStyle.Both.
            Assert.Equal(new object[] { "s", -5m, 100m, 7m, 0.5m, 1, TickStyle.Both, true, slider.CanvSize },
                new object[] { copy.SettingsVariable, copy.MinValue, copy.MaxValue, copy.Value, copy.Increment, copy.DecimalPlaces, copy.TickStyle, copy.ShowTicksLabels, copy.CanvSize });
        }

        [Fact]
        public void OldScaleFactorFileOpensConverted()
        {
            string path = Path.GetTempFileName();
            // The file uses a slider with a scaleFactor of 100 and numbers stored in scaled units;
            // list c holds a maximum of 8.
            File.WriteAllText(path, "<worksheet>" +
                "<region left='20' top='20'><math>c:=mat(\"max\"≡8,2,1)</math></region>" +
                "<region left='20' top='40'><math>d:=mat(\"max\"≡9,2,1)</math></region>" +
                "<region left='20' top='60'><slider name='r' settings='c' scaleFactor='100' orientation='Horizontal' maxValue='500' minValue='0' value='250' increment='1' tickStyle='None' tickFrequency='10' /></region>" +
                "</worksheet>");
            var document = new Document();

            document.Load(path, sheet.Plugin);
            File.Delete(path);

            var slider = (SliderRegion)document.Regions.Last();
            // Each stored number is divided by 100: 500 → 5, 250 → 2.5, 1 → 0.01, 10 → 0.1, and
            // the factor 100 gives two decimal places.
            Assert.Equal(new[] { 5m, 2.5m, 0.01m, 0.1m }, new[] { slider.MaxValue, slider.Value, slider.Increment, slider.TickFrequency });
            Assert.Equal(2, slider.DecimalPlaces);
            Assert.StartsWith("Scale factor is obsolete", slider.ErrorText);

            WithDialog(slider.SettingsDialog, form =>
            {
                // Choosing another list in the dialog clears the obsolete-factor error, and list
                // d's maximum 9 then applies.
                Field<TextBox>(form, "settingsVariable").Text = "d";
                Click(form, "ok");
            });
            Assert.Null(slider.ErrorText);
            Assert.Equal(9, slider.MaxValue);
        }

        [Fact]
        public void UndoAndRedoRestoreValueAndSettings()
        {
            var slider = sheet.InsertSlider("x");
            var display = sheet.AddMath("x=", 200);
            slider.Orientation = Orientation.Vertical;
            slider.TickStyle = TickStyle.TopLeft;
            slider.ShowTicksLabels = true;
            slider.Value = 30;
            slider.UpdateSizes();
            slider.CallEvaluation();
            // UpdateSizes and CallEvaluation bring the layout and x up to date first, so this size
            // is the baseline for the labels of maximum 100.
            var narrow = slider.CanvSize;
            WithDialog(slider.SettingsDialog, form =>
            {
                Field<TextBox>(form, "maximum").Text = "1000000";
                Field<TextBox>(form, "value").Text = "500000";
                Click(form, "ok");
            });
            // A vertical slider with labels widens when the labels of 1000000 get longer.
            Assert.True(slider.CanvSize.Width > narrow.Width);

            // One undo is expected to revert the whole dialog change together: maximum, value,
            // shown x and canvas size.
            sheet.Document.History.Undo();

            Assert.Equal(100, slider.MaxValue);
            Assert.Equal("x=30", display.DisplayText);
            // The tick labels show the restored maximum again.
            Assert.Equal(narrow, slider.CanvSize);

            sheet.Document.History.Redo();

            Assert.Equal(1000000, slider.MaxValue);
            Assert.Equal("x=500000", display.DisplayText);
        }

        [Fact]
        public void CloneKeepsTheSettings()
        {
            var slider = sheet.InsertSlider("x");
            slider.SettingsVariable = "s";
            slider.Value = 7;
            slider.TickFrequency = 5;
            slider.Orientation = Orientation.Vertical;
            slider.TickStyle = TickStyle.Both;
            slider.ShowTicksLabels = true;
            slider.UpdateSizes();

            var clone = (SliderRegion)slider.Clone();

            // The clone must match field by field, including the canvas size from UpdateSizes.
            Assert.Equal(new object[] { "x", "s", 7m, 5m, Orientation.Vertical, TickStyle.Both, true, slider.CanvSize },
                new object[] { clone.Terms[0].Text, clone.SettingsVariable, clone.Value, clone.TickFrequency, clone.Orientation, clone.TickStyle, clone.ShowTicksLabels, clone.CanvSize });
        }

        [Fact]
        public void ViewerTrackBarFollowsAndSetsTheValue()
        {
            var slider = sheet.InsertSlider("x");
            var display = sheet.AddMath("x=", 140);
            slider.MaxValue = 10;
            slider.Increment = 0.5m;
            slider.Value = 2.5m;
            var panel = new Panel { Width = 400, Height = 40 };
            bool showOrdinal = true;

            // The test expects true and exactly one TrackBarEx among the panel's controls.
            Assert.True(slider.CreateControlContent(panel, ref showOrdinal));

            var trackBar = panel.Controls.OfType<Controls.TrackBarEx>().Single();
            // The track bar counts in whole numbers: 50 and 10 are 20 times the slider's 2.5 and
            // 0.5.
            Assert.Equal(50, trackBar.Value);
            Assert.Equal(10, trackBar.Increment);
            // 57 corresponds to 2.85, which snaps to the nearer 0.5 step, 3. The loop pumps
            // messages until x shows 3 or three seconds pass.
            trackBar.Value = 57;
            var until = DateTime.Now.AddSeconds(3);
            while (display.DisplayText != "x=3" && DateTime.Now < until)
                Application.DoEvents();
            Assert.Equal(3, slider.Value);
            Assert.Equal("x=3", display.DisplayText);
        }

        [Fact]
        public void PasteTakesOnlyAName()
        {
            var slider = sheet.InsertSlider();

            // Only a plain name is accepted. Text starting with a digit or holding an operator is
            // refused, and the placeholder # stays.
            Assert.False(slider.Paste(new TextClipboard("2x")));
            Assert.False(slider.Paste(new TextClipboard("a+b")));
            Assert.Equal("#", slider.Terms[0].Text);
            Assert.True(slider.Paste(new TextClipboard("x1")));
            Assert.Equal("x1", slider.Terms[0].Text);
        }
    }
}
