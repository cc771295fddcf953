/*
 * Shows the device's sample rate and clock source on panel buttons, and sends clock-source clicks
 * out as a command. Three dependency properties drive the display. Their change callbacks light
 * the matching rate indicator, check the matching source button and, while the source is not
 * locked, make it blink. A click never sets ClockSource itself, so the buttons follow a click only
 * when ClockSource is set again from outside. The callbacks reach named parts, so they need
 * InitializeComponent to have run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Camel.Controls;
using Camel.MIDI;

namespace Camel.Section
{
    public partial class ControlSection : Canvas
    {
        #region UIPropertys

        /// <summary>
        /// Lights exactly one of the six rate indicators when the value equals its rate, e.g. 88200
        /// turns on fs88_2 and clears the other five. Any other value, including the default 0,
        /// turns all six off.
        /// </summary>
        public static readonly DependencyProperty SampleRateProperty = DependencyProperty.Register("SampleRate", typeof(uint), typeof(ControlSection), new UIPropertyMetadata((uint)0, (d, e) =>
        {
            var s = (ControlSection)d;
            var value = (uint)e.NewValue;
            s.fs44_1.Onf = value == 44100;
            s.fs48.Onf = value == 48000;
            s.fs88_2.Onf = value == 88200;
            s.fs96.Onf = value == 96000;
            s.fs176_4.Onf = value == 176400;
            s.fs192.Onf = value == 192000;
        }));

        /// <summary>
        /// Checks the button of the new source and unchecks the other three. A value matching none
        /// of them leaves all four unchecked. While the source is unlocked, the matching one of
        /// ADAT, SPDIF or WCLK blinks High and the others stop. The internal source has no blink.
        /// Reading ClockSource inside the callback already yields the new value.
        /// </summary>
        public static readonly DependencyProperty ClockSourceProperty = DependencyProperty.Register("ClockSource", typeof(ClockSource), typeof(ControlSection), new UIPropertyMetadata(ClockSource.Unknown, (d, e) =>
        {
            var c = d as ControlSection;
            var cs = (ClockSource)e.NewValue;
            c.AdatButton.IsChecked = cs == ClockSource.ADAT;
            c.SpdifButton.IsChecked = cs == ClockSource.SPDIF;
            c.WordClockButton.IsChecked = cs == ClockSource.WCLK;
            c.InternalButton.IsChecked = cs == ClockSource.Internal22M;
            
            if (!c.ClockSourceIsLocked)
            {
                c.AdatButton.Blink = c.ClockSource == ClockSource.ADAT ? BlinkState.High : BlinkState.Stop;
                c.SpdifButton.Blink = c.ClockSource == ClockSource.SPDIF ? BlinkState.High : BlinkState.Stop;
                c.WordClockButton.Blink = c.ClockSource == ClockSource.WCLK ? BlinkState.High : BlinkState.Stop;
            }
        }));

        /// <summary>
        /// Unlocking makes the current source blink, by the same rule the ClockSource callback
        /// uses. Locking stops all three blinks and re-checks the button for the current source, so
        /// a locked source shows checked and not blinking. InternalButton is not touched here.
        /// </summary>
        public static readonly DependencyProperty ClockSourceIsLockedProperty = DependencyProperty.Register("ClockSourceIsLocked", typeof(bool), typeof(ControlSection), new UIPropertyMetadata(false, (d, e) =>
        {
            var c = d as ControlSection;
            var b = (bool)e.NewValue;

            if (!b) // pass false to Blink setting.
            {
                c.AdatButton.Blink = c.ClockSource == ClockSource.ADAT ? BlinkState.High : BlinkState.Stop;
                c.SpdifButton.Blink = c.ClockSource == ClockSource.SPDIF ? BlinkState.High : BlinkState.Stop;
                c.WordClockButton.Blink = c.ClockSource == ClockSource.WCLK ? BlinkState.High : BlinkState.Stop;
            }
            else
            {
                c.AdatButton.Blink = BlinkState.Stop;
                c.SpdifButton.Blink = BlinkState.Stop;
                c.WordClockButton.Blink = BlinkState.Stop;

                c.AdatButton.IsChecked = c.ClockSource == ClockSource.ADAT;
                c.SpdifButton.IsChecked = c.ClockSource == ClockSource.SPDIF;
                c.WordClockButton.IsChecked = c.ClockSource == ClockSource.WCLK;
            }                
        }));



        #endregion

        #region Dependency Propertys

        /// <summary>
        /// Runs with the clicked button's Tag, a ClockSource, converted to the ushort the command
        /// unboxes. CanExecute is asked with the section itself.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(ControlSection), new PropertyMetadata(null));

        #endregion
        
        #region Properties

        public uint SampleRate
        {
            get { return (uint)GetValue(SampleRateProperty); }
            set { SetValue(SampleRateProperty, value); }
        }

        public ClockSource ClockSource
        {
            get { return (ClockSource)GetValue(ClockSourceProperty); }
            set { SetValue(ClockSourceProperty, value); }
        }

        public bool ClockSourceIsLocked
        {
            get { return (bool)GetValue(ClockSourceIsLockedProperty); }
            set { SetValue(ClockSourceIsLockedProperty, value); }
        }

        public ICommand Command
        {
            get{return (ICommand)GetValue(CommandProperty);}
            set{SetValue(CommandProperty, value);}
        }

        #endregion


        public ControlSection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tag and ClockSource are compared as bytes, so a click on the source already in use sends
        /// nothing. Otherwise the command runs only if it is set, CanExecute accepts this section
        /// and the sender is a MixerButton. A click from any other sender is ignored.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MixerButton;

            // 시계 소스가 동일하면 패스.
            if (item != null && Convert.ToByte(item.Tag) == (byte)ClockSource)
                return;

            // ClockSource 프로퍼티가 바인딩 될 수 있으에 직접 여기서 처리하지 않고 이벤트 핸들러로 변경사항을 전송함.
            if (this.Command != null && this.Command.CanExecute(this) && item != null)
                this.Command.Execute(Convert.ToUInt16(item.Tag));
        }

    }
}
