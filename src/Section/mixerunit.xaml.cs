/*
 * One mixer channel strip: a phase button, effect-send, pan and mix-level sliders, mute and solo
 * buttons and a pair of level meters. Channel and Section are pushed down to the six controls,
 * while the value dependency properties forward each change to the matching control. Layout
 * switches such as InvalidatePhase and IsMonaural alter the strip in place and cannot be undone.
 * The slider handlers convert between thumb position, value and text through SliderUtility, each
 * slider using one matching pair of curves.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Camel.Section
{

	public partial class MixerUnit : StackPanel
	{
		/// <summary>
		/// Backing store for Channel; it is a plain field, not a dependency property, so Channel
		/// cannot be a binding target.
		/// </summary>
		byte channel;


		public byte Channel
		{
			set
			{
				// Setting Channel copies the value into all six controls at once; changing the
				// field alone would leave them on the old channel.
				this.channel = value;

				this.PhaseButton.Channel    = value;
				this.EfxSendSlider.Channel  = value;
				this.PanSlider.Channel      = value;
				this.MuteButton.Channel     = value;
				this.SoloButton.Channel     = value;
				this.MixLevelSlider.Channel = value;
			}

			get { return this.channel; }
		}


		#region Dependency Properties

		/// <summary>
		/// The section is fanned out to the same six controls that receive Channel.
		/// </summary>
		public static readonly DependencyProperty SectionProperty =
			DependencyProperty.Register("Section", typeof(Camel.MIDI.Section),
				typeof(MixerUnit), new PropertyMetadata(MIDI.Section.NONE,
					new PropertyChangedCallback((d,e) =>
					{
						var u = d as MixerUnit;
						var nsec = (Camel.MIDI.Section)(e.NewValue);
						u.PhaseButton.Section    = nsec;
						u.EfxSendSlider.Section  = nsec;
						u.PanSlider.Section      = nsec;
						u.MuteButton.Section     = nsec;
						u.SoloButton.Section     = nsec;
						u.MixLevelSlider.Section = nsec;
					})));

		/// <summary>
		/// With a false default, assigning false first does not fire the callback, so the button
		/// keeps its XAML state.
		/// </summary>
		public static readonly DependencyProperty PhaseProperty =
			DependencyProperty.Register("Phase", typeof(bool),
				typeof(MixerUnit), new PropertyMetadata(false,
					new PropertyChangedCallback((d, e) =>
					{
						var u = d as MixerUnit;
						u.PhaseButton.IsChecked = (bool)(e.NewValue);
					})));

		/// <summary>
		/// The NaN default leaves the slider untouched until a real value is set, because the
		/// callback fires only when the value changes.
		/// </summary>
		public static readonly DependencyProperty EfxSendProperty =
			DependencyProperty.Register("EfxSend", typeof(double),
				typeof(MixerUnit), new PropertyMetadata(double.NaN,
					new PropertyChangedCallback((d, e) =>
					{
						var u = d as MixerUnit;
						u.EfxSendSlider.Value = (double)(e.NewValue);
					})));

		public static readonly DependencyProperty PanProperty =
			DependencyProperty.Register("Pan", typeof(double),
				typeof(MixerUnit), new PropertyMetadata(double.NaN,
					new PropertyChangedCallback((d, e) =>
					{
						var u = d as MixerUnit;
						u.PanSlider.Value = (double)(e.NewValue);
					})));

		public static readonly DependencyProperty MuteProperty =
			DependencyProperty.Register("Mute", typeof(bool),
				typeof(MixerUnit), new PropertyMetadata(false,
					new PropertyChangedCallback((d, e) =>
					{
						var u = d as MixerUnit;
						u.MuteButton.IsChecked = (bool)(e.NewValue);
					})));

		public static readonly DependencyProperty SoloProperty =
			DependencyProperty.Register("Solo", typeof(bool),
				typeof(MixerUnit), new PropertyMetadata(false,
					new PropertyChangedCallback((d, e) =>
					{
						var u = d as MixerUnit;
						u.SoloButton.IsChecked = (bool)(e.NewValue);
					})));

		public static readonly DependencyProperty MixLevelProperty =
			DependencyProperty.Register("MixLevel", typeof(double),
				typeof(MixerUnit), new PropertyMetadata(double.NaN,
					new PropertyChangedCallback((d, e) =>
					{
						var u = d as MixerUnit;
						u.MixLevelSlider.Value = (double)(e.NewValue);
					})));

		/// <summary>
		/// The default is boxed as UInt16 because WPF rejects a default whose type differs from the
		/// registered property type.
		/// </summary>
		public static readonly DependencyProperty LeftSideLevelProperty =
			DependencyProperty.Register("LeftSideLevel", typeof(UInt16),
				typeof(MixerUnit), new PropertyMetadata((UInt16)0,
					new PropertyChangedCallback((d, e) =>
					{
						var u = d as MixerUnit;
						u.LevelMeterL.Level = (ushort)(e.NewValue);
					})));

		public static readonly DependencyProperty RightSideLevelProperty =
			DependencyProperty.Register("RightSideLevel", typeof(UInt16),
				typeof(MixerUnit), new PropertyMetadata((UInt16)0,
					new PropertyChangedCallback((d, e) =>
					{
						var u = d as MixerUnit;
						u.LevelMeterR.Level = (ushort)(e.NewValue);
					})));

		#endregion

		#region Public Properties

		public Camel.MIDI.Section Section
		{
			set { SetValue(SectionProperty, value); }
			get { return (Camel.MIDI.Section)(GetValue(SectionProperty)); }
		}

		public bool Phase
		{
			set
			{
				SetValue(PhaseProperty, value);
			}
			get {
				return (bool)GetValue(PhaseProperty);
			}
		}

		public double EfxSend
		{
			set { SetValue(EfxSendProperty, value); }
			get { return (double)GetValue(EfxSendProperty); }
		}

		public double Pan
		{
			set { SetValue(PanProperty, value); }
			get { return (double)GetValue(PanProperty); }
		}

		public bool Mute
		{
			set { SetValue(MuteProperty, value); }
			get { return (bool)GetValue(MuteProperty); }
		}

		public bool Solo
		{
			set { SetValue(SoloProperty, value); }
			get { return (bool)GetValue(SoloProperty); }
		}

		public double MixLevel
		{
			set { SetValue(MixLevelProperty, value); }
			get { return (double)GetValue(MixLevelProperty); }
		}

		public UInt16 LeftSideLevel
		{
			set { SetValue(LeftSideLevelProperty, value); }
			get { return (UInt16)GetValue(LeftSideLevelProperty); }
		}

		/// <summary>
		/// Exposed as double but stored as UInt16: the cast drops any fraction, e.g. 12.7 stores
		/// 12, and the getter widens it back.
		/// </summary>
		public double RightSideLevel
		{
			set { SetValue(RightSideLevelProperty, (UInt16)value); }
			get { return (UInt16)GetValue(RightSideLevelProperty); }
		}

		public bool InvalidatePhase
		{
			set
			{
				// Removing the button is one-way: false does nothing, and the removed button still
				// receives Channel and Section updates.
				if (value == true)
					this.Children.Remove(this.PhaseButton);
			}
		}

		public bool IsMonaural
		{
			set {
				// Mono mode unlinks the left meter, drops the right meter from the panel and
				// shifts the left one over; false does nothing.
				if (value == true) {
					this.LevelMeterL.LinkedLevelmeter = null;
					this.LevelMeterL.Margin = new Thickness(10, 0, 0, 0);
					this.LevelMeterPanel.Children.Remove(this.LevelMeterR);
					Canvas.SetLeft(this.LevelMeterL, 11);
				}
			}
		}

		public Camel.Controls.LevelMeterType Type
		{
			set {
				// Applies to both meters, including the right one after IsMonaural removed it.
				this.LevelMeterL.LevelMeterType = value;
				this.LevelMeterR.LevelMeterType = value;
			}
		}
		#endregion

		#region Constructor

		public MixerUnit()
		{
			this.InitializeComponent();
			// The meters are linked to each other only after InitializeComponent has created them.
			LevelMeterL.LinkedLevelmeter = LevelMeterR;
			LevelMeterR.LinkedLevelmeter = LevelMeterL;
		}

		#endregion

		#region Event Controlling Method

		/// <summary>
		/// ProcessNewValue maps a thumb position (Current of Length) to a value and
		/// ProcessThumbPosition maps back; each slider pairs the inverse functions of one curve,
		/// curve 2 here and curve 1 for the mix level, so a value round-trips to the same position.
		/// </summary>
		double EfxSendSlider_ProcessNewValue(object sender, Camel.Controls.ProcessNewValueEventArgs e)
		{
			return SliderUtility.ConvertPositionToCurvedValue2(e.Current, e.Length);
		}

		double EfxSendSlider_ProcessThumbPosition(object sender, Camel.Controls.ProcessThumbPositionEventArgs e)
		{
			return SliderUtility.ConvertCurvedValueToPosition2(e.NewValue, e.TrackLength);
		}

		double MixLevelSlider_ProcessThumbPosition(object sender, Camel.Controls.ProcessThumbPositionEventArgs e)
		{
			return SliderUtility.ConvertCurvedValueToPosition1(e.NewValue, e.TrackLength);
		}

		double MixLevelSlider_ProcessNewValue(object sender, Camel.Controls.ProcessNewValueEventArgs e)
		{
			return SliderUtility.ConvertPositionToCurvedValue1(e.Current, e.Length);
		}

		string MixLevelSlider_ConvertValueToText(object sender, Camel.Controls.ConvertValueToTextEventArgs e)
		{
			return SliderUtility.ConvertLevelValueToText(e.CurrentValue);
		}

		double MixLevelSlider_ConvertTextToValue(object sender, Camel.Controls.ConvertTextToValueEventArgs e)
		{
			return SliderUtility.ConvertTextToValue(e.CurrentValue, e.NewText);
		}

		string PanSlider_ConvertValueToText(object sender, Camel.Controls.ConvertValueToTextEventArgs e)
		{
			return SliderUtility.ConvertDoubleToPanString(e.CurrentValue);
		}

		double PanSlider_ConvertTextToValue(object sender, Camel.Controls.ConvertTextToValueEventArgs e)
		{
			double result = SliderUtility.ConvertPanStringToDouble(e.NewText);
			// A NaN result keeps the current value instead of moving the slider to NaN.
			if (double.IsNaN(result))
				return e.CurrentValue;

			return result;
		}

		double EfxSendSlider_ConvertTextToValue(object sender, Camel.Controls.ConvertTextToValueEventArgs e)
		{
			return SliderUtility.ConvertTextToValue(e.CurrentValue, e.NewText);
		}

		double PanSlider_ProcessNewValue(object sender, Camel.Controls.ProcessNewValueEventArgs e)
		{
			// Pan uses a linear mapping with 100 passed in both directions so position and value
			// stay inverse.
			return SliderUtility.ConvertPositionToLinearValue(e.Current, e.Length, 100);
		}

		double PanSlider_ProcessThumbPosition(object sender, Camel.Controls.ProcessThumbPositionEventArgs e)
		{
			return SliderUtility.ConvertLinearValueToPosition(e.NewValue, 100, e.TrackLength);
		}

		#endregion

	}

}
