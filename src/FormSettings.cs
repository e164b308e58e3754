/*
 * Shows a slider region's settings as editable fields, and writes them back to the live region
 * only when every field passes. The constructor fills the controls from the region and stacks them
 * into rows through AddRow. The OK click runs Apply, which parses each field with Read and tests
 * the rules with Check. It stops at the first failure and leaves that text in the message label.
 * On success Apply writes each property, rebuilds the canvas's value list and sizes, and sets
 * DialogResult to OK to report the change.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace SliderRegion
{
    /// <summary>
    /// The slider's settings dialog. OK checks the fields by the rules that a settings list must
    /// follow and writes them to the region; a bad field keeps the dialog open with a message that
    /// names it. Cancel changes nothing.
    /// </summary>
    public class FormSettings : Form
    {
        /// <summary>
        /// A copy of the region taken when the dialog opens.
        /// </summary>
        public readonly SliderRegion RegionBackup;

        /// <summary>
        /// The region being edited; Apply changes it in place, while RegionBackup keeps the state
        /// from before.
        /// </summary>
        private readonly SliderRegion region;
        private readonly TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, AutoSize = true };
        private readonly TextBox settingsVariable = new TextBox { Name = "settingsVariable" };
        private readonly ComboBox orientation = new ComboBox { Name = "orientation", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox tickPosition = new ComboBox { Name = "tickPosition", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox minimum = new TextBox { Name = "minimum" };
        private readonly TextBox maximum = new TextBox { Name = "maximum" };
        private readonly TextBox value = new TextBox { Name = "value" };
        private readonly TextBox increment = new TextBox { Name = "increment" };
        private readonly TextBox tickFrequency = new TextBox { Name = "tickFrequency" };
        /// <summary>
        /// NumericUpDown throws when given a value outside Minimum..Maximum, so the region's
        /// DecimalPlaces must lie in 0..15 when the dialog opens.
        /// </summary>
        private readonly NumericUpDown decimalPlaces = new NumericUpDown { Name = "decimalPlaces", Minimum = 0, Maximum = 15 };
        private readonly CheckBox showThumbLabel = new CheckBox { Name = "showThumbLabel", Text = "Value label on the thumb", AutoSize = true };
        private readonly CheckBox showTicksLabels = new CheckBox { Name = "showTicksLabels", Text = "Tick labels", AutoSize = true };
        private readonly Label message = new Label { Name = "message", ForeColor = Color.Red, AutoSize = true };

        public FormSettings(SliderRegion region)
        {
            this.region = region;
            // The backup is taken before any control is filled or any edit is applied.
            RegionBackup = new SliderRegion(region);
            Text = "Slider settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            orientation.Items.AddRange(new object[] { "Horizontal", "Vertical" });
            tickPosition.Items.AddRange(new object[] { "None", "Top/Left", "Bottom/Right", "Both" });
            // The lists follow the order of the Orientation and TickStyle enumerations.
            orientation.SelectedIndex = (int)region.Orientation;
            tickPosition.SelectedIndex = (int)region.TickStyle;
            settingsVariable.Text = region.SettingsVariable;
            // Numbers are shown and parsed with the invariant culture, so the round trip works in
            // any locale; 2.5 always appears as "2.5".
            minimum.Text = Format(region.MinValue);
            maximum.Text = Format(region.MaxValue);
            value.Text = Format(region.Value);
            increment.Text = Format(region.Increment);
            tickFrequency.Text = Format(region.TickFrequency);
            decimalPlaces.Value = region.DecimalPlaces;
            showThumbLabel.Checked = region.ShowThumbLabel;
            showTicksLabels.Checked = region.ShowTicksLabels;

            AddRow("Settings variable", settingsVariable);
            AddRow("Orientation", orientation);
            AddRow("Tick position", tickPosition);
            AddRow("Minimum", minimum);
            AddRow("Maximum", maximum);
            AddRow("Value", value);
            AddRow("Increment", increment);
            AddRow("Tick frequency", tickFrequency);
            AddRow("Decimal places", decimalPlaces);
            AddRow("", showThumbLabel);
            AddRow("", showTicksLabels);
            AddRow("", message);

            var ok = new Button { Name = "ok", Text = "OK" };
            // Cancel closes through its DialogResult alone and never calls Apply, so the region
            // stays as it was.
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // OK has no DialogResult of its own, so the dialog stays open until Apply succeeds and
            // sets one.
            ok.Click += (sender, e) => Apply();
            AddRow("", new FlowLayoutPanel { AutoSize = true, WrapContents = false, Controls = { ok, cancel } });
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(table);
        }

        /// <summary>
        /// With two columns, each call fills one row with a caption and its control, so the order
        /// of calls is the order of rows.
        /// </summary>
        private void AddRow(string caption, Control control)
        {
            table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
            if (control is TextBox || control is ComboBox)
                control.Width = 160;
        }

        private static string Format(decimal number)
        {
            return number.ToString(CultureInfo.InvariantCulture);
        }

        private bool Read(TextBox box, string caption, out decimal number)
        {
            // NumberStyles.Float accepts a sign, a decimal point, an exponent such as "1e-3" and
            // surrounding spaces, but no group separators; on failure the number is 0.
            if (decimal.TryParse(box.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return true;
            message.Text = caption + " must be a number";
            return false;
        }

        /// <summary>
        /// Returns the rule unchanged so calls can be chained in Apply's || sequence.
        /// </summary>
        private bool Check(bool rule, string failure)
        {
            if (!rule)
                message.Text = failure;
            return rule;
        }

        private void Apply()
        {
            decimal min, max, current, step, frequency;
            // Every read and rule runs before any property is written, so a failure leaves the
            // region untouched; only the first failure's message is shown.
            if (!Read(minimum, "Minimum", out min) || !Read(maximum, "Maximum", out max) || !Read(value, "Value", out current) ||
                !Read(increment, "Increment", out step) || !Read(tickFrequency, "Tick frequency", out frequency) ||
                !Check(max > min, "Maximum value must be greater than the minimum value") ||
                !Check(step >= 0.000000000000001m, "Increment value must be greater than or equal to 1e-15") ||
                !Check(frequency >= 0, "Tick frequency cannot be negative"))
                return;

            var newOrientation = (Orientation)orientation.SelectedIndex;
            // The slider keeps its length when it is turned.
            if (newOrientation != region.Orientation)
                region.CanvSize = new Size(region.CanvSize.Height, region.CanvSize.Width);
            region.Orientation = newOrientation;
            region.TickStyle = (TickStyle)tickPosition.SelectedIndex;
            region.MinValue = min;
            region.MaxValue = max;
            // An out-of-range value is clamped, not rejected: with a range of 0..10, an entry of
            // 15 becomes 10 and -3 becomes 0.
            region.Value = Math.Max(min, Math.Min(max, current));
            region.Increment = step;
            region.TickFrequency = frequency;
            region.DecimalPlaces = (int)decimalPlaces.Value;
            region.ShowThumbLabel = showThumbLabel.Checked;
            region.ShowTicksLabels = showTicksLabels.Checked;
#pragma warning disable CS0618 // Type or member is obsolete
            // A new settings variable lifts the "scale factor is obsolete" error of an old file.
            if (settingsVariable.Text != region.ScaleFactorVariable)
                region.ScaleFactorVariable = "";
#pragma warning restore CS0618 // Type or member is obsolete
            // This must come after the scale-factor test, which compares the new text with the old
            // variable.
            region.SettingsVariable = settingsVariable.Text;
            // The value labels are rebuilt before the sizes are recomputed, since the layout can
            // measure those labels.
            region.GetCanvas().UpdateValuesList();
            region.UpdateSizes();
            DialogResult = DialogResult.OK;
        }
    }
}
