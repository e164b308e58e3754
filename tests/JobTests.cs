using Xunit;

namespace SliderRegion.Tests
{
    public class JobTests
    {
        [Fact]
        public void NamedSliderDefinesItsVariable()
        {
            var sheet = new Worksheet();
            var slider = sheet.InsertSlider();
            var display = sheet.AddMath("x=", 140);
            slider.Value = 42;
            sheet.Document.Evaluate();
            Assert.Equal("SyntaxError", slider.ErrorText);

            Worksheet.Type(slider, "x");

            Assert.Null(slider.ErrorText);
            Assert.Equal("x=42", display.DisplayText);
        }
    }
}
