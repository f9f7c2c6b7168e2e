/*
 * Checks that CalculateProperties turns raw fields set on a PixObject into its measurements. The
 * inputs describe the dark and light squares of the framework tests' worked image, plus a case
 * whose pixel count is zero.
 */
using System.Drawing;
using PixcavatorFrameworkNET;
using Xunit;

namespace PixcavatorFrameworkNET.Tests
{
    public class PixObjectTests
    {
        /// <summary>
        /// Every raw field is set before the single CalculateProperties call, because the
        /// measurements asserted afterwards are derived from these fields.
        /// </summary>
        private static PixObject Calculate(int birth, int dim, int frame, int death, int[] integral, int length, int[] totalIntegral, int curvature)
        {
            PixObject pixObject = new PixObject();
            pixObject.Birth = birth;
            pixObject.Dim = dim;
            pixObject.Frame = frame;
            pixObject.Death = death;
            pixObject.Integral = integral;
            pixObject.Length = length;
            pixObject.TotalIntegral = totalIntegral;
            pixObject.Curvature = curvature;
            pixObject.CalculateProperties();
            return pixObject;
        }

        [Fact]
        public void CalculatePropertiesDerivesTheMeasurementsOfDarkAndLightObjects()
        {
            // The expected values agree with the inputs: Location (9,9) is 950/100 truncated,
            // Contrast 128 is Death 128 minus Birth 1 plus 1, and Saliency 12800 equals both
            // TotalIntegral[0] and Size 100 times Contrast 128.
            PixObject dark = Calculate(1, 0, 128, 128, new int[] { 100, 950, 950 }, 40, new int[] { 12800, 121600, 121600 }, 4);
            Assert.Equal(PixObjectType.Dark, dark.Type);
            Assert.Equal(new Point(9, 9), dark.Location);
            Assert.Equal(new Point(9, 9), dark.AltLocation);
            Assert.Equal(new[] { 100, 128, 0, 12800, 38, 83, 128, 128 },
                new[] { dark.Size, dark.Contrast, dark.Intensity, dark.Saliency, dark.Perimeter, dark.Roundness, dark.Border, dark.AvgContrast });

            // Likewise 1504/64 and 1824/64 truncate to (23,28), Contrast 127 is 255 minus 129 plus
            // 1, and Saliency 8128 is 64 times 127.
            PixObject light = Calculate(129, 1, 129, 255, new int[] { 64, 1504, 1824 }, 32, new int[] { 8128, 191008, 231648 }, 4);
            Assert.Equal(PixObjectType.Light, light.Type);
            Assert.Equal(new Point(23, 28), light.Location);
            Assert.Equal(new Point(23, 28), light.AltLocation);
            Assert.Equal(new[] { 64, 127, 255, 8128, 30, 85, 128, 127 },
                new[] { light.Size, light.Contrast, light.Intensity, light.Saliency, light.Perimeter, light.Roundness, light.Border, light.AvgContrast });

            // A first Integral entry of 0, the divisor in the location figures above, gives a zero
            // location and zero measurements, and the call still completes.
            PixObject empty = Calculate(1, 0, 10, 10, new int[] { 0, 50, 50 }, 12, new int[] { 0, 40, 40 }, 4);
            Assert.Equal(new Point(0, 0), empty.Location);
            Assert.Equal(new Point(0, 0), empty.AltLocation);
            Assert.Equal(new[] { 0, 0, 0, 0, 0 }, new[] { empty.Size, empty.Saliency, empty.Perimeter, empty.Roundness, empty.AvgContrast });
        }
    }
}
