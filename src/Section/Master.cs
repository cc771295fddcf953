/*
 * Wires the master strip's controls to one mixer channel and supplies its sliders' value
 * conversions. Setting MixerSection casts the enum to a byte channel on the return slider, the
 * mute button and the master level slider. The two level meters are linked to each other in the
 * constructor. The master level slider maps through the curved conversions and level text, and the
 * effect-type slider maps linearly with the constant 7.0 in both directions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Camel.Controls;
using Camel.MIDI;

namespace Camel.Section
{
    public partial class Master : Canvas
    {
        #region Dependency Property

        /// <summary>
        /// 믹서 섹션에 의한 채널을 설정합니다.
        /// </summary>
        public static readonly DependencyProperty MixerSectionProperty = DependencyProperty.Register("MixerSection", typeof(MixerSection), typeof(Master), new PropertyMetadata(MixerSection.MainOut, (d, e) =>
        {
            // The callback does not run for the MainOut default, so the three controls keep their
            // channel from markup until another section is set.
            var m = d as Master;
            m.EfxReternSlider.Channel = (byte)(MixerSection)e.NewValue;
            m.MuteButton.Channel = (byte)(MixerSection)e.NewValue;
            m.MasterLevelSlider.Channel = (byte)(MixerSection)e.NewValue;
        }));

        #endregion

        #region Properties

        public MixerSection MixerSection
        {
            get { return (MixerSection)GetValue(MixerSectionProperty); }
            set { SetValue(MixerSectionProperty, value); }
        }

       

        #endregion

        #region 생성자

        public Master()
        {
            InitializeComponent();

            // Each meter gets the other as its link, so the pair is linked both ways. This needs
            // the parts created by InitializeComponent.
            LevelMeterL.LinkedLevelmeter = LevelMeterR;
            LevelMeterR.LinkedLevelmeter = LevelMeterL;
        }

        #endregion

        #region Values Convert
        /// <summary>
        /// Thumb position and new value use the matching curved pair, ConvertCurvedValueToPosition2
        /// and ConvertPositionToCurvedValue2, so keep the two in step when changing either.
        /// </summary>
        private double MasterLevelSlider_ProcessThumbPosition(object sender, ProcessThumbPositionEventArgs e)
        {
            return SliderUtility.ConvertCurvedValueToPosition2(e.NewValue, e.TrackLength);
        }

        private double MasterLevelSlider_ProcessNewValue(object sender, ProcessNewValueEventArgs e)
        {
            return SliderUtility.ConvertPositionToCurvedValue2(e.Current, e.Length);
        }

        /// <summary>
        /// Both shown text and entered text go through SliderUtility, so display format and parsing
        /// live in one place.
        /// </summary>
        private string MasterLevelSlider_ConvertValueToText(object sender, ConvertValueToTextEventArgs e)
        {
            return SliderUtility.ConvertLevelValueToText(e.CurrentValue);
        }

        private double MasterLevelSlider_ConvertTextToValue(object sender, ConvertTextToValueEventArgs e)
        {
            return SliderUtility.ConvertTextToValue(e.CurrentValue, e.NewText);
        }

        /// <summary>
        /// Only text-to-value is overridden for the return slider. Its display is the slider's own;
        /// its thumb follows the master level's curve.
        /// </summary>
        private double EfxReternSlider_ConvertTextToValue(object sender, ConvertTextToValueEventArgs e)
        {
            return SliderUtility.ConvertTextToValue(e.CurrentValue, e.NewText);
        }

        /// <summary>
        /// Both directions pass 7.0, so change them together.
        /// </summary>
        private double EfxTypeSlider_ProcessNewValue(object sender, ProcessNewValueEventArgs e)
        {
            return SliderUtility.ConvertPositionToLinearValue(e.Current, e.Length, 7.0);
        }

        private double EfxTypeSlider_ProcessThumbPosition(object sender, ProcessThumbPositionEventArgs e)
        {
            return SliderUtility.ConvertLinearValueToPosition(e.NewValue, 7.0, e.TrackLength);
        }



        #endregion
    }
}
