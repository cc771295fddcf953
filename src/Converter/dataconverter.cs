/*
 * Static helpers that map bools to 1/0 and back, convert doubles to and from a 14-bit
 * two's-complement fixed-point value with 6 fraction bits, and pick a fixed width for each panel
 * state.
 */
using System;


namespace Camel.Converter
{
	public class DataConverter
	{
		public static UInt16 ConvertBoolToUshort(bool state)
		{
			if (state) return 1;
			else return 0;
		}

		public static bool ConvertUshortToBool(UInt16 value)
		{
			if (value == 0) return false;
			else return true;
		}

		public static double ConvertQ8_6ToDouble(UInt16 value)
		{
			UInt16 temp = value;
			// Bit 13 is the sign; setting bits 14 and 15 sign-extends, so 0x3FC0 becomes 0xFFC0 =
			// -64, which divides to -1.0.
			if ((value & (1 << 13)) != 0)
				temp |= 0xC000;

			return (((Int16)temp) / 64.0);
		}

		public static UInt16 ConvertDoubleToQ8_6(double value)
		{
			int result = 0;
			int temp = 0;
			int temp2 = 0;
			double work = Math.Abs(value);
			double pos = 1.0 / 2;

			temp = ((Int16)work);
			result = (temp << 6) & 0x3FC0;
			work -= temp;

			for (int i = 0; i < 6; i++)
			{
				if (work >= pos)
				{
					temp2 |= (0x20 >> i);
					work -= pos;
				}
				pos /= 2;
			}
			result |= temp2;
			if (value < 0)
				result = (~result + 1) & 0x3FFF;

			return (ushort)result;
		}

		public static double ConvertStateToWidth(PanelState state)
		{
			double result;

			switch (state)
			{
				case PanelState.FullOpen:
					result = 1868;
					break;
				case PanelState.OpenComputer:
					result = 1364;
					break;
				case PanelState.OpenPreAmp:
					result = 1364;
					break;
				default:
					result = 860;
					break;
			}


			return result;
		}

	}
}
