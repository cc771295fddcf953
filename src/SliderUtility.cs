using System;
using System.Globalization;

namespace Camel
{
    /// <summary>
    /// Maps a slider's thumb position to its value and back, and a value to its text and back.
    /// A position runs from 0 to the track length. Each position/value pair is an exact inverse,
    /// so the thumb and the value always agree.
    /// </summary>
    public static class SliderUtility
    {
        /// <summary>
        /// The lowest level in dB. The device reads it as off, and it shows as "-inf".
        /// </summary>
        private const double MinimumLevel = -127.0;
        // Top of curve 1 (mix level) and of curve 2 (effect send, master level), in dB.
        private const double MaximumLevel1 = 6.0;
        private const double MaximumLevel2 = 0.0;
        private const string MinimumLevelText = "-inf";

        private const double PanCenter = 50.0;

        /// <summary>
        /// Linear: position 0 gives 0 and the track's end gives range.
        /// </summary>
        public static double ConvertPositionToLinearValue(double current, double length, double range)
        {
            return current / length * range;
        }

        public static double ConvertLinearValueToPosition(double value, double range, double trackLength)
        {
            return value / range * trackLength;
        }

        /// <summary>
        /// Mix level: -127 dB (off) at the bottom to +6 dB at the top.
        /// </summary>
        public static double ConvertPositionToCurvedValue1(double current, double length)
        {
            return ConvertPositionToLevel(current, length, MaximumLevel1);
        }

        public static double ConvertCurvedValueToPosition1(double value, double trackLength)
        {
            return ConvertLevelToPosition(value, trackLength, MaximumLevel1);
        }

        /// <summary>
        /// Effect send and master level: -127 dB (off) at the bottom to 0 dB at the top.
        /// </summary>
        public static double ConvertPositionToCurvedValue2(double current, double length)
        {
            return ConvertPositionToLevel(current, length, MaximumLevel2);
        }

        public static double ConvertCurvedValueToPosition2(double value, double trackLength)
        {
            return ConvertLevelToPosition(value, trackLength, MaximumLevel2);
        }

        /// <summary>
        /// The lowest level gives "-inf"; any other level gives dB with one decimal.
        /// </summary>
        public static string ConvertLevelValueToText(double value)
        {
            if (value <= MinimumLevel)
            {
                return MinimumLevelText;
            }
            return value.ToString("0.0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads what ConvertLevelValueToText writes. Text that is not a number keeps currentValue.
        /// </summary>
        public static double ConvertTextToValue(double currentValue, string text)
        {
            string work = text.Trim();
            if (string.Equals(work, MinimumLevelText, StringComparison.OrdinalIgnoreCase))
            {
                return MinimumLevel;
            }

            double value;
            if (double.TryParse(work, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return currentValue;
        }

        /// <summary>
        /// 0 to 100 with 50 the centre: 0 gives "L50", 50 gives "C" and 100 gives "R50".
        /// </summary>
        public static string ConvertDoubleToPanString(double value)
        {
            int pan = (int)Math.Round(value - PanCenter);
            if (pan < 0)
            {
                return "L" + (-pan).ToString(CultureInfo.InvariantCulture);
            }
            if (pan > 0)
            {
                return "R" + pan.ToString(CultureInfo.InvariantCulture);
            }
            return "C";
        }

        /// <summary>
        /// Reads "C", "L0" to "L50" and "R0" to "R50" (either case). Anything else gives NaN.
        /// </summary>
        public static double ConvertPanStringToDouble(string text)
        {
            string work = text.Trim().ToUpperInvariant();
            if (work == "C")
            {
                return PanCenter;
            }

            int pan;
            if (work.Length < 2
                || !int.TryParse(work.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out pan)
                || pan > PanCenter)
            {
                return double.NaN;
            }
            if (work[0] == 'L')
            {
                return PanCenter - pan;
            }
            if (work[0] == 'R')
            {
                return PanCenter + pan;
            }
            return double.NaN;
        }

        /// <summary>
        /// The level falls with the square of the distance from the top, so the upper part of the
        /// track, where levels are set most often, is the finest.
        /// </summary>
        private static double ConvertPositionToLevel(double current, double length, double maximum)
        {
            double rest = 1.0 - Math.Max(0.0, Math.Min(1.0, current / length));
            return maximum - (maximum - MinimumLevel) * rest * rest;
        }

        private static double ConvertLevelToPosition(double value, double trackLength, double maximum)
        {
            double level = Math.Max(MinimumLevel, Math.Min(maximum, value));
            return (1.0 - Math.Sqrt((maximum - level) / (maximum - MinimumLevel))) * trackLength;
        }
    }
}
