/*
 * Runs the image analysis from the command line and prints one line for each object found. The
 * first argument names the image, and up to four more give the minimum size, contrast, saliency
 * and roundness. An image over the engine's size limit ends with a message instead of a list.
 */
using System;
using System.Collections.Generic;
using PixcavatorFrameworkNET;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            // A missing minimum defaults to 0, which filters nothing out, while args[0] has no
            // default.
            int size = args.Length > 1 ? Int32.Parse(args[1]) : 0;
            int contrast = args.Length > 2 ? Int32.Parse(args[2]) : 0;
            int saliency = args.Length > 3 ? Int32.Parse(args[3]) : 0;
            int roundness = args.Length > 4 ? Int32.Parse(args[4]) : 0;
            try
            {
                List<PixObject> pixObjects = new PixcavatorFramework().AnalyzeImage(args[0], size, contrast, saliency, roundness);
                foreach (PixObject pixObject in pixObjects)
                {
                    Console.WriteLine("{0} {1} location ({2},{3}) size {4} contrast {5} intensity {6} roundness {7} saliency {8} perimeter {9} contour {10}",
                        pixObject.Number, pixObject.Type, pixObject.Location.X, pixObject.Location.Y, pixObject.Size, pixObject.Contrast,
                        pixObject.Intensity, pixObject.Roundness, pixObject.Saliency, pixObject.Perimeter, pixObject.ContourCount);
                }
            }
            catch (MaximumSizeExceededException)
            {
                Console.WriteLine("The image is larger than the engine's maximum size.");
            }
        }
    }
}
