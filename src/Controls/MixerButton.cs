/*
 * A button that serves as a mixer control. Its IMixerControl Data is the bool IsChecked, and
 * Section, Channel and Parameter are plain properties that default to NONE and 0. A click can
 * first flip IsChecked. It then either runs the bound Command with the button itself as the
 * argument or falls back to the normal ButtonBase click. Changes to IsChecked or IsEnabled ask for
 * a new render pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Camel.MIDI;
using System.Windows.Media;

namespace Camel.Controls
{
    public class MixerButton : ButtonBase, IMixerControl
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(MixerButton), new UIPropertyMetadata(false,
                (d, e) => ((MixerButton)d).InvalidateVisual()));
        public static readonly DependencyProperty BlinkProperty =
            DependencyProperty.Register("Blink", typeof(BlinkState), typeof(MixerButton), new UIPropertyMetadata(BlinkState.Stop));

        #region Property

        public double Scale { get; set; }
        public MIDI.Section Section { get; set; }
        public byte Channel { get; set; }
        public byte Parameter { get; set; }

        public Type DataType { get { return typeof(bool); } }
        /// <summary>
        /// The setter unboxes, so it accepts only a boxed bool; any other type, or null, throws.
        /// </summary>
        public object Data
        {
            get { return this.IsChecked; }
            set { this.IsChecked = (bool)value; }
        }
        public bool IsToggleEnabled
        { get; set; }

        public MixerButton()
        {
            Scale = 1.0;
            Section = MIDI.Section.NONE;
            Channel = 0x0;
            Parameter = 0x0;
            IsToggleEnabled = false;
            // Enabling or disabling requests a fresh render, just as an IsChecked change does.
            IsEnabledChanged += MixerButton_IsEnabledChanged;
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public BlinkState Blink
        {
            get { return (BlinkState)GetValue(BlinkProperty); }
            set { SetValue(BlinkProperty, value); }
        }
        #endregion

        protected override void OnClick()
        {
            // The toggle happens before the command runs, so the command sees the new IsChecked.
            if (this.IsToggleEnabled)
            {
                this.IsChecked = !this.IsChecked;
            }
            // The command gets this button as its argument, not CommandParameter.
            if (this.Command != null && this.Command.CanExecute(this))
            {
                this.Command.Execute(this);
                // Returning here skips base.OnClick, so the Click event is not raised when the
                // command has run.
                return;
            }
            base.OnClick();
        }

        private void MixerButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.InvalidateVisual();
        }

        /// <summary>
        /// Drawn here only when no template is applied. Only an ImageBrush background is drawn,
        /// stretched to the rendered size.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Template != null)
            {
                return;
            }

            var brush = Background as ImageBrush;
            if (brush != null)
            {
                drawingContext.DrawImage(brush.ImageSource, new Rect(0, 0, ActualWidth, ActualHeight));
            }
        }
    }
}
