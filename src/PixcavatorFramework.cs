/*
 * Turns an image file into a list of PixObject instances by driving the native analysis and
 * parsing what it writes. AnalyzeImage hands file names and thresholds to PixcavatorFacade through
 * its static fields and runs it. It then reads two temporary files in step: the main file holds
 * one integer per line, forming fixed-order records, and the points file holds an x line and a y
 * line for each contour point. After parsing, it replaces the facade's dark and light counts with
 * its own tallies and deletes both files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Drawing;

namespace PixcavatorFrameworkNET
{
    public class PixcavatorFramework
    {
        /// <summary>
        /// Returns Int32.MinValue both at end of stream and for a line that does not parse, so a
        /// line holding exactly -2147483648 also reads as end of data.
        /// </summary>
        private int GetNextInt(StreamReader streamReader)
        {
            string nextString = streamReader.ReadLine();
            if (nextString == null)
            {
                return Int32.MinValue;
            }
            Int32 nextInt = Int32.MinValue;
            try
            {
                nextInt = Int32.Parse(nextString);
            }
            catch
            {
                nextInt = Int32.MinValue;
            }
            return nextInt;
        }

        /// <summary>
        /// Reads one line for a scalar property, or three consecutive lines for an int[] property
        /// such as Integral, then assigns the value through reflection. Returns false as soon as
        /// any line is missing or unparsable, leaving the property unchanged. propertyName must
        /// match a public PixObject property exactly, since an unknown name makes GetProperty
        /// return null.
        /// </summary>
        private bool SetIntProperty(PixObject obj, string propertyName, StreamReader streamReader)
        {
            int integer1 = GetNextInt(streamReader);
            if (integer1 == Int32.MinValue)
            {
                return false;
            }

            object value = integer1;

            PropertyInfo propertyInfo = typeof(PixObject).GetProperty(propertyName);
            if (propertyInfo.PropertyType.IsArray)
            {
                int integer2 = GetNextInt(streamReader);
                if (integer2 == Int32.MinValue)
                {
                    return false;
                }
                int integer3 = GetNextInt(streamReader);
                if (integer3 == Int32.MinValue)
                {
                    return false;
                }
                value = new int[] { integer1, integer2, integer3 };
            }
            propertyInfo.SetValue(obj, value);

            return true;
        }

        /// <summary>
        /// Parameters are matched to the facade fields by name, so their order here differs from
        /// the order of the native call.
        /// </summary>
        public List<PixObject> AnalyzeImage(string imageFileName, int size, int contrast, int saliency, int roundness)
        {
            string tempOutputFileName = Path.GetTempFileName();
            string tempPointsFileName = Path.GetTempFileName();

            PixcavatorFacade.inputFile = imageFileName;
            PixcavatorFacade.outputFile = tempOutputFileName;
            PixcavatorFacade.outputPointsFile = tempPointsFileName;
            PixcavatorFacade.size = size;
            PixcavatorFacade.contrast = contrast;
            PixcavatorFacade.roundness = roundness;
            PixcavatorFacade.saliency = saliency;
            PixcavatorFacade.channel = 2;

            PixcavatorFacade.Analysis();

            // A value of -13 in the first count after the native run aborts with
            // MaximumSizeExceededException before any file is read.
            if (PixcavatorFacade.ndoR == -13)
            {
                throw new MaximumSizeExceededException();
            }

            StreamReader streamReader = new StreamReader(PixcavatorFacade.outputFile);
            StreamReader pointsStreamReader = new StreamReader(PixcavatorFacade.outputPointsFile);
            int loCount = 0;
            int doCount = 0;

            int ordinal = 1;
            List<PixObject> pixObjects = new List<PixObject>();
            // Each record spans 13 lines in this order: Birth, Dim, Frame, three Integral values,
            // Length, three TotalIntegral values, Death, Curvature and ContourCount. The first
            // missing or bad line ends the loop, and the partly filled object is dropped.
            while (true)
            {
                PixObject pixObject = new PixObject();
                if (!SetIntProperty(pixObject, "Birth", streamReader))
                {
                    break;
                }
                if (!SetIntProperty(pixObject, "Dim", streamReader))
                {
                    break;
                }
                if (!SetIntProperty(pixObject, "Frame", streamReader))
                {
                    break;
                }
                if (!SetIntProperty(pixObject, "Integral", streamReader))
                {
                    break;
                }
                if (!SetIntProperty(pixObject, "Length", streamReader))
                {
                    break;
                }
                if (!SetIntProperty(pixObject, "TotalIntegral", streamReader))
                {
                    break;
                }
                if (!SetIntProperty(pixObject, "Death", streamReader))
                {
                    break;
                }
                if (!SetIntProperty(pixObject, "Curvature", streamReader))
                {
                    break;
                }
                if (!SetIntProperty(pixObject, "ContourCount", streamReader))
                {
                    break;
                }
                // Ordinals start at 1 and count only complete records.
                pixObject.Number = ordinal++;
                // Points are consumed from the points file in record order, so each object's
                // ContourCount must match the number of pairs written for it.
                for (int i = 0; i < pixObject.ContourCount; i++)
                {
                    int x = GetNextInt(pointsStreamReader);
                    int y = GetNextInt(pointsStreamReader);
                    Point point = new Point(x, y);
                    pixObject.Contour.Add(point);
                }
                pixObject.CalculateProperties();
                if (pixObject.Type == PixObjectType.Dark)
                {
                    doCount++;
                }
                else
                {
                    loCount++;
                }
                pixObjects.Add(pixObject);
            }
            // Overwrites the native counts with tallies of the parsed objects: dark into ndoR and
            // light into nloR. The green and blue counts keep the values the native call set.
            PixcavatorFacade.ndoR = doCount;
            PixcavatorFacade.nloR = loCount;
            // The readers are closed first because File.Delete fails on a file that is still open.
            streamReader.Close();
            pointsStreamReader.Close();
            File.Delete(PixcavatorFacade.outputFile);
            File.Delete(PixcavatorFacade.outputPointsFile);
            return pixObjects;
        }
    }

    /// <summary>
    /// Thrown by AnalyzeImage when the native run leaves -13 in the first count.
    /// </summary>
    public class MaximumSizeExceededException : ApplicationException
    {
        public MaximumSizeExceededException()
            : base()
        {
        }
    }
}
