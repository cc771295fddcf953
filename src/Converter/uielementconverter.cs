/*
 * WPF value converters for XAML bindings: bool negation, bool to Visibility, channel number to
 * mixer section, and an image brush to a button image or a suffixed variant of it.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Camel.Converter
{
	/// <summary>
	/// Inverts Boolean values used on XAML.
	/// </summary>
	public class BoolInverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Both directions negate, so a two-way binding round-trips; a null or non-bool value
			// throws on the unboxing cast.
			return !((bool)(value));
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return !((bool)(value));
		}
	}

	/// <summary>
	/// XAML上で使用するBooleanをVisibilityに変換するコンバーター
	/// </summary>
	public class BooleanToVisiblityConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// True maps to Collapsed and false to Visible.
			return ((bool)(value) == true ? Visibility.Collapsed : Visibility.Visible);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// XAML上で使用するチャネル番号をSectionに変換するコンバーター
	/// </summary>
	public class MixerSectionConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			int val = (int)(value);
			string t = parameter as string;

			// The parameter selects the base section and the channel is ORed into it, e.g. channel
			// 3 with "Input" gives INPUT_MAIN | 3; any other parameter yields NONE.
			if (t == "Input")
				return (Camel.MIDI.Section)((int)Camel.MIDI.Section.INPUT_MAIN | val);
			else if (t == "Playback")
				return (Camel.MIDI.Section)((int)Camel.MIDI.Section.PLAYBACK_MAIN | val);
			else
				return (Camel.MIDI.Section.NONE);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Keeps only the low 4 bits of the section, so it recovers channel values 0 to 15.
			return (byte)((Camel.MIDI.Section)(value)) & 15;
		}
	}

	/// <summary>
	/// XAML上で使用するImageBrushをボタン画像に変換するコンバーター
	/// </summary>
	public class ButtonImageConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var ibrush = value as System.Windows.Media.ImageBrush;
			if (ibrush == null)
				return null;

			// Without a parameter the brush's image source is returned; with one, a new brush is
			// loaded from the source URI with the parameter inserted before each ".png", e.g.
			// "_on" turns a.png into a_on.png.
			if (parameter == null)
			{
				return (ibrush.ImageSource);
			}
			else
			{
				return new System.Windows.Media.ImageBrush(
					new System.Windows.Media.Imaging.BitmapImage(
						new Uri(ibrush.ImageSource.ToString().Replace(".png", (string)parameter + ".png"), UriKind.Absolute)
					)
				);
			}

		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return (value);
		}
	}
}
