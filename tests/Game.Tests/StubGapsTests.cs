using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StubGapsTests
    {
        [Fact]
        public void ColorUtilityWritesUpperCaseRgbHex()
        {
            Assert.Equal("17CC39", ColorUtility.ToHtmlStringRGB(new Color32(23, 204, 57, 255)));
        }

        [Fact]
        public void CentimetersConvertPixelsThroughDpi()
        {
            Assert.Equal(2.54f, Screen.dpi.Centimeters(), 4);
        }
    }
}
