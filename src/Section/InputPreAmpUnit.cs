/*
 * Drives one input strip made of a gain slider, auto-gain, HiZ, Locut and Phase buttons, and a
 * clip LED. Each dependency property's callback copies its new value straight onto one child
 * control. Channel is a plain property that stamps the channel number onto the five interactive
 * controls. The Invalidate setters take controls off the canvas for good. The slider handlers
 * convert between value, text and thumb position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Camel.Controls;

namespace Camel.Section
{
    public partial class InputPreAmpUnit : Canvas
    {
        #region UIPropertys

        #region LevelClip

        /// <summary>
        /// Any nonzero clip value lights ClipLED, and only 0 turns it off.
        /// </summary>
        public static readonly DependencyProperty LevelClipProperty = DependencyProperty.Register("LevelClip", typeof(ushort), typeof(InputPreAmpUnit), new PropertyMetadata(((ushort)0), (d, e) =>
        {
            var i = d as InputPreAmpUnit;
            var clip = (ushort)e.NewValue;
            i.ClipLED.Onf = clip > 0;
        }));

        #endregion

        #region InpuGain

        /// <summary>
        /// The default is NaN, so the first numeric value always counts as a change and reaches
        /// GainSlider.Value.
        /// </summary>
        public static readonly DependencyProperty InpuGainProperty = DependencyProperty.Register("InpuGain", typeof(double), typeof(InputPreAmpUnit), new PropertyMetadata(double.NaN, (d, e) =>
        {
            var i = d as InputPreAmpUnit;
            var gain = (double)e.NewValue;
            i.GainSlider.Value = gain;
        }));

        #endregion

        #region AutoGain

        public static readonly DependencyProperty AutoGainProperty = DependencyProperty.Register("AutoGain", typeof(BlinkState), typeof(InputPreAmpUnit), new PropertyMetadata(BlinkState.Stop, (d, e) =>
        {
            var i = d as InputPreAmpUnit;
            var value = (BlinkState)e.NewValue;
            i.AutoGainButton.Blink = value;
        }));

        #endregion

        #region HiZ

        /// <summary>
        /// HiZ, Locut and Phase each mirror their bool onto one button's IsChecked.
        /// </summary>
        public static readonly DependencyProperty HiZProperty = DependencyProperty.Register("HiZ", typeof(bool), typeof(InputPreAmpUnit), new PropertyMetadata(false, (d, e) =>
        {
            var i = d as InputPreAmpUnit;
            var value = (bool)e.NewValue;
            i.HiZButton.IsChecked = value;
        }));

        #endregion

        #region Locut

        public static readonly DependencyProperty LocutProperty = DependencyProperty.Register("Locut", typeof(bool), typeof(InputPreAmpUnit), new PropertyMetadata(false, (d, e) =>
        {
            var i = d as InputPreAmpUnit;
            var value = (bool)e.NewValue;
            i.LocutButton.IsChecked = value;
        }));

        #endregion

        #region Phase

        public static readonly DependencyProperty PhaseProperty = DependencyProperty.Register("Phase", typeof(bool), typeof(InputPreAmpUnit), new PropertyMetadata(false, (d, e) =>
        {
            var i = d as InputPreAmpUnit;
            var value = (bool)e.NewValue;
            i.PhaseButton.IsChecked = value;
        }));

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// 채널을 적용합니다.
        /// </summary>
        private byte channel;

        /// <summary>
        /// Channel is a plain CLR property, not a dependency property, so it cannot be a binding
        /// target. Setting it copies the number to GainSlider and the four buttons, and ClipLED
        /// gets none. Controls already removed by an Invalidate setter still receive it.
        /// </summary>
        public byte Channel
        {
            get { return channel; }
            set
            {
                channel = value;
                GainSlider.Channel = value;
                AutoGainButton.Channel = value;
                HiZButton.Channel = value;
                LocutButton.Channel = value;
                PhaseButton.Channel = value;
            }
        }

        public ushort LevelClip
        {
            get { return (ushort)this.GetValue(LevelClipProperty); }
            set { this.SetValue(LevelClipProperty, value); }
        }

        public double InpuGain
        {
            get { return (double)this.GetValue(InpuGainProperty); }
            set { this.SetValue(InpuGainProperty, value); }
        }

        public BlinkState AutoGain
        {
            get { return (BlinkState)this.GetValue(AutoGainProperty); }
            set { this.SetValue(AutoGainProperty, value); }
        }

        public bool HiZ
        {
            get { return (bool)this.GetValue(HiZProperty); }
            set { this.SetValue(HiZProperty, value); }
        }

        public bool Locut
        {
            get { return (bool)this.GetValue(LocutProperty); }
            set { this.SetValue(LocutProperty, value); }
        }

        public bool Phase
        {
            get { return (bool)this.GetValue(PhaseProperty); }
            set { this.SetValue(PhaseProperty, value); }
        }

        /// <summary>
        /// These are write-only switches: true takes the control out of Children, and false does
        /// nothing. Nothing puts a control back, and the property callbacks keep writing to a
        /// removed control even though it no longer shows.
        /// </summary>
        public bool InvalidateGain
        {
            set
            {
                if (value)
                    this.Children.Remove(GainSlider);
            }
        }

        public bool InvalidateAutoGain
        {
            set
            {
                if (value)
                    this.Children.Remove(AutoGainButton);
            }
        }

        public bool InvalidateHiZ
        {
            set
            {
                if (value)
                    this.Children.Remove(HiZButton);
            }
        }

        /// <summary>
        /// Removing Locut also removes ClipLED, so LevelClip has no visible effect after this.
        /// </summary>
        public bool InvalidateLocut
        {
            set
            {
                if (value)
                {
                    this.Children.Remove(LocutButton);
                    this.Children.Remove(ClipLED);
                }
            }
        }

        #endregion

        public InputPreAmpUnit()
        {
            InitializeComponent();
        }

        #region values Converter

        /// <summary>
        /// Rounds to a whole number for display, e.g. 12.6 shows as "13".
        /// </summary>
        private string GainSlider_ConvertValueToText(object sender, ConvertValueToTextEventArgs e)
        {
            return e.CurrentValue.ToString("F0");
        }

        private double GainSlider_ConvertTextToValue(object sender, ConvertTextToValueEventArgs e)
        {
            if (e.NewText == "")
                return e.CurrentValue;

            return Convert.ToDouble(e.NewText);
        }

        /// <summary>
        /// Maps the thumb position within the track length to a value using the constant 60. The
        /// thumb-position handler below passes the same 60, so change both together to keep value
        /// and position in agreement.
        /// </summary>
        private double GainSlider_ProcessNewValue(object sender, ProcessNewValueEventArgs e)
        {
            return SliderUtility.ConvertPositionToLinearValue(e.Current, e.Length, 60);
        }

        private double GainSlider_ProcessThumbPosition(object sender, ProcessThumbPositionEventArgs e)
        {
            return SliderUtility.ConvertLinearValueToPosition(e.NewValue, 60, e.TrackLength);
        }
        #endregion
    }
}
