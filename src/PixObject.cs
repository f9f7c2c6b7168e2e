/*
 * Holds the raw numbers read for one detected image object and derives its measurements from them.
 * The parser fills Birth, Dim, Frame, Integral, Length, TotalIntegral, Death, Curvature and
 * ContourCount, and appends contour points. It then calls CalculateProperties, which overwrites
 * Location, AltLocation, Type, Size, Contrast, Intensity, Saliency, Perimeter, Roundness, Border
 * and AvgContrast from those inputs. If an input changes afterwards, the derived values stay stale
 * until CalculateProperties runs again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PixcavatorFrameworkNET
{
    public class PixObject
    {
        private int _birth;
        public int Birth
        {
            get { return _birth; }
            set { _birth = value; }
        }

        private int _dim;
        public int Dim
        {
            get { return _dim; }
            set { _dim = value; }
        }

        private int _frame;
        public int Frame
        {
            get { return _frame; }
            set { _frame = value; }
        }

        /// <summary>
        /// Three entries: dividing index 1 and index 2 by index 0 gives Location.
        /// CalculateProperties reads all three, so a replacement array needs at least three
        /// elements.
        /// </summary>
        private int[] _integral;
        public int[] Integral
        {
            get { return _integral; }
            set { _integral = value; }
        }

        private int _length;
        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }

        /// <summary>
        /// Uses the same layout as Integral and feeds AltLocation, Saliency and AvgContrast.
        /// </summary>
        private int[] _totalIntegral;
        public int[] TotalIntegral
        {
            get { return _totalIntegral; }
            set { _totalIntegral = value; }
        }

        private PixObjectType _type;
        public PixObjectType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        private Point _location;
        public Point Location
        {
            get { return _location; }
            set { _location = value; }
        }

        private int _size;
        public int Size
        {
            get { return _size; }
            set { _size = value; }
        }

        private int _contrast;
        public int Contrast
        {
            get { return _contrast; }
            set { _contrast = value; }
        }

        private int _roundness;
        public int Roundness
        {
            get { return _roundness; }
            set { _roundness = value; }
        }

        private int _intensity;
        public int Intensity
        {
            get { return _intensity; }
            set { _intensity = value; }
        }

        private int _saliency;
        public int Saliency
        {
            get { return _saliency; }
            set { _saliency = value; }
        }

        private Point _altLocation;
        public Point AltLocation
        {
            get { return _altLocation; }
            set { _altLocation = value; }
        }

        private int _contourCount;
        public int ContourCount
        {
            get { return _contourCount; }
            set { _contourCount = value; }
        }

        /// <summary>
        /// Starts empty and non-null so the parser can append ContourCount points to it directly.
        /// </summary>
        private List<Point> _contour = new List<Point>();
        public List<Point> Contour
        {
            get { return _contour; }
            set { _contour = value; }
        }

        private long _number;
        public long Number
        {
            get { return _number; }
            set { _number = value; }
        }

        private long _id;
        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private int _perimeter;
        public int Perimeter
        {
            get { return _perimeter; }
            set { _perimeter = value; }
        }

        private int _border;
        public int Border
        {
            get { return _border; }
            set { _border = value; }
        }

        private int _avgContrast;
        public int AvgContrast
        {
            get { return _avgContrast; }
            set { _avgContrast = value; }
        }

        private int _death;
        public int Death
        {
            get { return _death; }
            set { _death = value; }
        }

        private int _curvature;
        public int Curvature
        {
            get { return _curvature; }
            set { _curvature = value; }
        }

        /// <summary>
        /// Allocates both three-element arrays so CalculateProperties can index them even if the
        /// parser never sets them.
        /// </summary>
        public PixObject()
        {
            _integral = new int[3];
            _totalIntegral = new int[3];
            _location = new Point();
            _altLocation = new Point();
        }

        public void CalculateProperties()
        {
            CalculateProperties(false);
        }

        public void CalculateProperties(bool suspendShapeCreation)
        {
            // A zero Integral[0] is treated as an empty object: location, perimeter, roundness and
            // average contrast fall back to 0 instead of dividing by zero. Integer division
            // truncates, so Integral {10, 53, 30} gives Location (5, 3).
            int integral0 = _integral[0];
            _location.X = integral0 != 0 ? _integral[1] / integral0 : 0;
            _location.Y = integral0 != 0 ? _integral[2] / integral0 : 0;

            int alt0 = _totalIntegral[0];
            _altLocation.X = alt0 != 0 ? _totalIntegral[1] / alt0 : 0;
            _altLocation.Y = alt0 != 0 ? _totalIntegral[2] / alt0 : 0;

            // Only Dim 1 counts as Light. Any other Dim, including 0, is Dark and selects the
            // Birth and Frame branches below.
            _type = _dim == 1 ? PixObjectType.Light : PixObjectType.Dark;
            _size = Math.Abs(integral0);
            // For Light, Death 200 and Frame 150 give 51; for Dark, Frame 90 and Birth 40 also
            // give 51.
            _contrast = _dim == 1 ? _death - _frame + 1 : _frame - _birth + 1;
            _intensity = _dim == 1 ? _death : _birth - 1;
            _saliency = Math.Abs(alt0);
            double perimeter = integral0 != 0 ? _length : 0;
            int curvature = integral0 != 0 ? _curvature : 0;
            // Curvature units are counted at 1/1.4142 of their length. For example, Length 20 with
            // Curvature 4 gives 20 - 4 + 4 / 1.4142 ≈ 18.83, which is stored truncated as 18.
            perimeter = integral0 != 0 ? perimeter - curvature + curvature / 1.4142 : 0;
            _perimeter = (int)perimeter;
            // Uses the untruncated perimeter: Integral[0] 25 with perimeter 18.83 gives 100 × 25 ×
            // 4 × 3.1417 / 354.5 ≈ 88.6, which rounds to 89.
            _roundness = (int)(integral0 != 0 ? Math.Round(100 * Math.Abs(integral0 * 4d * 3.1417 / (perimeter * perimeter))) : 0);
            // Light objects take one less than Frame.
            _border = _dim == 1 ? _frame - 1 : _frame;
            // Divides absolute values as integers, so TotalIntegral[0] 500 over Integral[0] -25
            // gives 20.
            _avgContrast = integral0 == 0 ? 0 : Math.Abs(alt0) / Math.Abs(integral0);
        }
    }

    /// <summary>
    /// Set by CalculateProperties from Dim alone.
    /// </summary>
    public enum PixObjectType
    {
        Light,
        Dark
    };
}
