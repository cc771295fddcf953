/*
 * A meter control that keeps three dependency properties. Level is the incoming value.
 * ReductedLevel is the displayed level, which jumps up at once but falls back one step per 100 ms
 * DispatcherTimer tick until it meets Level. PeakHold latches whenever Level goes above 7. A
 * left-button release clears PeakHold on this meter and on its linked meter, and so does any
 * change of IsEnabled. The meter type only picks the control's width.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Camel.Controls
{
    public class LevelMeter : Control
    {
        public static readonly DependencyProperty LevelMeterTypeProperty =
            DependencyProperty.Register("LevelMeterType", typeof(LevelMeterType), typeof(LevelMeter),
            new UIPropertyMetadata(Controls.LevelMeterType.Default,
                (d, e) =>
                {
                    var levelMeter = (d as LevelMeter);
                    // Short gives a width of 19, and Default or any other value gives 33.
                    if ((LevelMeterType)e.NewValue == LevelMeterType.Short)
                    {
                        levelMeter.Width = 19;
                    }
                    else
                    {
                        levelMeter.Width = 33;
                    }
                }));
        public static readonly DependencyProperty LevelProperty =
            DependencyProperty.Register("Level", typeof(ushort), typeof(LevelMeter),
            new UIPropertyMetadata((ushort)0,
                (d, e) =>
                {
                    var levelMeter = (d as LevelMeter);
                    var level = (ushort)e.NewValue;
                    // A Level of 8 or more latches PeakHold, and lower levels never clear it.
                    if (level > 7)
                    {
                        levelMeter.PeakHold = true;
                    }
                    // Rises show at once. Example: with ReductedLevel 2, a Level of 6 sets
                    // ReductedLevel to 6 and starts the decay timer if it is stopped.
                    if (level > levelMeter.ReductedLevel)
                    {
                        levelMeter.ReductedLevel = level;
                        levelMeter.StartLevelReductionTimer();
                    }
                }));
        public static readonly DependencyProperty ReductedLevelProperty = DependencyProperty.Register("ReductedLevel", typeof(ushort), typeof(LevelMeter),
          new UIPropertyMetadata((ushort)0));
        public static readonly DependencyProperty PeakHoldProperty =
            DependencyProperty.Register("PeakHold", typeof(bool), typeof(LevelMeter), new UIPropertyMetadata(false,
                (d, e) =>
                {
                    var levelMeter = (d as LevelMeter);
                    // While Level is still above 7, a request to clear PeakHold is undone here, so
                    // the hold can be released only once Level is 7 or less.
                    if (levelMeter.Level > 7)
                    {
                        levelMeter.PeakHold = true;
                    }
                }));

        private DispatcherTimer LevelReductionTimer = null;
        #region Property

        /// <summary>
        /// An optional partner meter whose PeakHold is cleared together with this one's on a
        /// left-button release.
        /// </summary>
        public LevelMeter LinkedLevelmeter
        {
            get;
            set;
        }

        public LevelMeter()
        {
            LinkedLevelmeter = null;
            LevelReductionTimer = new DispatcherTimer();
            LevelReductionTimer.Interval = TimeSpan.FromMilliseconds(100);
            LevelReductionTimer.Tick += ReduceLevel;
            IsEnabledChanged += LevelMeter_IsEnabledChanged;
        }

        private void LevelMeter_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.PeakHold = false;
        }

        public LevelMeterType LevelMeterType
        {
            get { return (LevelMeterType)GetValue(LevelMeterTypeProperty); }
            set { SetValue(LevelMeterTypeProperty, value); }
        }

        public ushort Level
        {
            get { return (ushort)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }

        public ushort ReductedLevel
        {
            get { return (ushort)GetValue(ReductedLevelProperty); }
            set { SetValue(ReductedLevelProperty, value); }
        }
        public bool PeakHold
        {
            get { return (bool)GetValue(PeakHoldProperty); }
            set { SetValue(PeakHoldProperty, value); }
        }
        #endregion

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            PeakHold = false;
            if (LinkedLevelmeter != null)
            {
                LinkedLevelmeter.PeakHold = false;
            }
        }

        public void StartLevelReductionTimer()
        {
            // Only a stopped timer is started, so a running decay keeps its schedule.
            if (!LevelReductionTimer.IsEnabled)
            {
                LevelReductionTimer.Start();
            }
        }

        private void ReduceLevel(object sender, EventArgs e)
        {
            // Example: ReductedLevel 5 falling to Level 2 takes three ticks. The timer stops only
            // when ReductedLevel drops below 1, which happens only when Level is 0. At any higher
            // Level, later ticks leave the value unchanged.
            if (this.ReductedLevel > this.Level)
            {
                --this.ReductedLevel;
                if (this.ReductedLevel < 1)
                {
                    this.LevelReductionTimer.Stop();
                }
            }
        }
    }
}
