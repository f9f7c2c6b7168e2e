/*
 * Runs the whole analysis on small grayscale files written to the temp folder. One test checks the
 * objects found in a worked image with three squares, another the effect of each minimum passed to
 * AnalyzeImage, and a third that an oversized image is refused.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using PixcavatorFrameworkNET;
using Xunit;

namespace PixcavatorFrameworkNET.Tests
{
    // One class: PixcavatorFacade keeps its state in static fields, and xunit runs one class's tests one at a time.
    public class PixcavatorFrameworkTests
    {
        /// <summary>
        /// Writes a binary PGM: the P5 header gives width, height and a maximum gray of 255,
        /// followed by one byte per pixel in row-major order, so pixels must hold width times
        /// height bytes. Each call uses a fresh random file name.
        /// </summary>
        private static string WritePgm(int width, int height, byte[] pixels)
        {
            string fileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pgm");
            byte[] header = Encoding.ASCII.GetBytes("P5\n" + width + " " + height + "\n255\n");
            File.WriteAllBytes(fileName, header.Concat(pixels).ToArray());
            return fileName;
        }

        // 40x40, gray 128: a black 10x10 square, a gray-60 6x6 square and a white 8x8 square.
        private static string WriteWorkedExample()
        {
            byte[] pixels = Enumerable.Repeat((byte)128, 40 * 40).ToArray();
            // Each row holds left x, top y, side length and gray value.
            int[,] squares = { { 5, 5, 10, 0 }, { 25, 5, 6, 60 }, { 20, 25, 8, 255 } };
            for (int s = 0; s < squares.GetLength(0); s++)
            {
                for (int y = squares[s, 1]; y < squares[s, 1] + squares[s, 2]; y++)
                {
                    for (int x = squares[s, 0]; x < squares[s, 0] + squares[s, 2]; x++)
                    {
                        pixels[y * 40 + x] = (byte)squares[s, 3];
                    }
                }
            }
            return WritePgm(40, 40, pixels);
        }

        private static int[] Sizes(List<PixObject> pixObjects)
        {
            return pixObjects.Select(pixObject => pixObject.Size).ToArray();
        }

        [Fact]
        public void AnalyzeImageFindsTheDarkAndLightObjects()
        {
            List<PixObject> pixObjects = new PixcavatorFramework().AnalyzeImage(WriteWorkedExample(), 0, 0, 0, 0);

            // Numbers start at 1, and the two dark squares come before the light one.
            Assert.Equal(new long[] { 1, 2, 3 }, pixObjects.Select(pixObject => pixObject.Number));
            Assert.Equal(new[] { PixObjectType.Dark, PixObjectType.Dark, PixObjectType.Light }, pixObjects.Select(pixObject => pixObject.Type));
            PixObject dark = pixObjects[0];
            // The black square spans 5 to 14 on both axes, so its centre 9.5 truncates to 9.
            Assert.Equal(new Point(9, 9), dark.Location);
            Assert.Equal(new[] { 100, 128, 0, 12800, 38, 83, 36 },
                new[] { dark.Size, dark.Contrast, dark.Intensity, dark.Saliency, dark.Perimeter, dark.Roundness, dark.ContourCount });
            // 36 is the number of border pixels of a 10x10 square, 4 times 10 minus 4, and the
            // contour starts at its top-left corner.
            Assert.Equal(36, dark.Contour.Count);
            Assert.Equal(new Point(5, 5), dark.Contour[0]);
            // Gray-60 square: 6x6 is 36 pixels, contrast 128 minus 60 is 68, and saliency 36 times
            // 68 is 2448.
            Assert.Equal(new[] { 36, 68, 60, 2448 }, new[] { pixObjects[1].Size, pixObjects[1].Contrast, pixObjects[1].Intensity, pixObjects[1].Saliency });
            PixObject light = pixObjects[2];
            Assert.Equal(new Point(23, 28), light.Location);
            // White square: contrast 255 minus 128 is 127, saliency 64 times 127 is 8128, and 28
            // is 4 times 8 minus 4 border pixels.
            Assert.Equal(new[] { 64, 127, 255, 8128, 30, 85, 28 },
                new[] { light.Size, light.Contrast, light.Intensity, light.Saliency, light.Perimeter, light.Roundness, light.ContourCount });
            Assert.Equal(new Point(20, 25), light.Contour[0]);
        }

        [Fact]
        public void AnalyzeImageDropsTheObjectsBelowEachMinimum()
        {
            string imageFileName = WriteWorkedExample();
            // One instance is reused for four calls on the same file, and each call sets only one
            // minimum.
            PixcavatorFramework framework = new PixcavatorFramework();

            // Size 50 drops only the 36-pixel square.
            Assert.Equal(new[] { 100, 64 }, Sizes(framework.AnalyzeImage(imageFileName, 50, 0, 0, 0)));
            // Contrast 128 keeps the dark square whose contrast is exactly 128, so a value equal
            // to the minimum passes, while 68 and 127 fall below it.
            Assert.Equal(new[] { 100 }, Sizes(framework.AnalyzeImage(imageFileName, 0, 128, 0, 0)));
            // Saliency 3000 drops the square at 2448 and keeps those at 12800 and 8128.
            Assert.Equal(new[] { 100, 64 }, Sizes(framework.AnalyzeImage(imageFileName, 0, 0, 3000, 0)));
            // Roundness 84 drops the black square at 83 and keeps the white one at 85 along with
            // the gray square.
            Assert.Equal(new[] { 36, 64 }, Sizes(framework.AnalyzeImage(imageFileName, 0, 0, 0, 84)));
        }

        [Fact]
        public void AnalyzeImageRefusesAnImageOverTheMaximumSize()
        {
            // An all-black 2001x1 image is enough to exceed the engine's maximum size.
            string imageFileName = WritePgm(2001, 1, new byte[2001]);

            Assert.Throws<MaximumSizeExceededException>(() => new PixcavatorFramework().AnalyzeImage(imageFileName, 0, 0, 0, 0));
        }
    }
}
