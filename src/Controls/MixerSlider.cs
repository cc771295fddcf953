/*
 * A mixer knob or fader built on RangeBase that works on two scales: Value, and a position along
 * the track between OffsetLength and TrackLength. Mouse input and drawing go to a handler object
 * chosen by SliderType, either a rotary knob or a vertical fader. Drags build up a working
 * position that SetNewValue clamps and hands to UpdateValue, which turns it into Value through the
 * ProcessNewValue event. Each Value change flows back through ProcessThumbPosition into
 * currentPosition, which the handlers draw from. A text box from the template shows the value and
 * writes typed text back through the conversion events.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Camel.MIDI;

namespace Camel.Controls
{
    #region SliderEventHandler
    /// <summary>
    /// Passed to ProcessNewValue. Current is the track position to convert, Start is the slider's
    /// Minimum and Length is its TrackLength. The parameterless form leaves all three NaN.
    /// </summary>
    public class ProcessNewValueEventArgs : EventArgs
    {
        public double Current { get; private set; }
        public double Start { get; private set; }
        public double Length { get; private set; }

        public ProcessNewValueEventArgs()
        {
            this.Current = double.NaN;
            this.Start = double.NaN;
            this.Length = double.NaN;
        }
        public ProcessNewValueEventArgs(double current, double start, double length)
        {
            this.Current = current;
            this.Start = start;
            this.Length = length;
        }
    }
    /// <summary>
    /// Passed to ProcessThumbPosition to turn a value (NewValue) into a track position, with
    /// TrackLength given for scaling. The parameterless form leaves both NaN.
    /// </summary>
    public class ProcessThumbPositionEventArgs : EventArgs
    {
        public double NewValue { get; private set; }
        public double TrackLength { get; private set; }

        public ProcessThumbPositionEventArgs()
        {
            this.NewValue = double.NaN;
            this.TrackLength = double.NaN;
        }
        public ProcessThumbPositionEventArgs(double newValue, double trackLength)
        {
            this.NewValue = newValue;
            this.TrackLength = trackLength;
        }
    }
    /// <summary>
    /// Passed to ConvertValueToText and carries the value to format for the text box.
    /// </summary>
    public class ConvertValueToTextEventArgs : EventArgs
    {
        public double CurrentValue { get; private set; }

        public ConvertValueToTextEventArgs()
        {
            this.CurrentValue = double.NaN;
        }
        public ConvertValueToTextEventArgs(double currentValue)
        {
            this.CurrentValue = currentValue;
        }
    }
    /// <summary>
    /// CurrentValue is the slider's Value before the typed text is applied.
    /// </summary>
    public class ConvertTextToValueEventArgs : EventArgs
    {
        public string NewText { get; private set; }
        public double CurrentValue { get; private set; }

        public ConvertTextToValueEventArgs()
        {
            this.NewText = null;
        }
        public ConvertTextToValueEventArgs(double currentValue, string newText)
        {
            this.CurrentValue = currentValue;
            this.NewText = newText;
        }
    }
    #endregion
    public class MixerSlider : System.Windows.Controls.Primitives.RangeBase, IMixerControl
    {
        #region MixerSliderHandler
        /// <summary>
        /// A strategy per slider type. The slider forwards left-button down, mouse move,
        /// left-button up and OnRender to whichever implementation SetupSliderHandler installed.
        /// </summary>
        private interface IMixerSliderHandler
        {
            void MouseLeftButtonDown(MixerSlider slider, System.Windows.Input.MouseButtonEventArgs e);
            void MouseLeftButtonUp(MixerSlider slider, System.Windows.Input.MouseButtonEventArgs e);
            void MouseMove(MixerSlider slider, System.Windows.Input.MouseEventArgs e);
            void Render(MixerSlider slider, DrawingContext drawingContext);
        }
        private class CircularSlider : IMixerSliderHandler
        {
            /// <summary>
            /// Building this handler resets shared slider state. Any Scale, OffsetLength, Velocity
            /// or RenderingOffset set before a SliderType change is overwritten, and the knob's
            /// track is fixed at 302 units.
            /// </summary>
            public CircularSlider(MixerSlider slider)
            {
                slider.isDragging = false;
                slider.Scale = 1;
                slider.TrackLength = 302;
                slider.OffsetLength = 0;
                slider.Velocity = new Vector(1, 1);
                slider.RenderingOffset = new Point(0, 0);
            }

            public void MouseLeftButtonDown(MixerSlider slider, MouseButtonEventArgs e)
            {
                // Presses outside ClickScope are ignored. With the default zero-size ClickScope,
                // practically no press lands inside it.
                if (!slider.ClickScope.Contains(e.GetPosition(slider)))
                {
                    return;
                }

                // If capture fails, the press is dropped before any drag state is set.
                if (!slider.CaptureMouse())
                {
                    return;
                }

                // Only a single click starts a drag. The second press of a double-click records
                // positions but does not drag.
                if (e.ClickCount == 1)
                {
                    slider.isDragging = true;
                }

                // キーボードコントロールキーが押されていたらリセットする
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    // Modifiers must equal Control exactly, so Ctrl together with Shift or Alt
                    // does not reset. The reset changes Value, and its ValueChanged handler has
                    // already moved currentPosition when the next line copies it.
                    slider.ResetValue();
                    slider.workPosition = slider.currentPosition;
                }
                else
                {
                    slider.workPosition = slider.currentPosition;
                }

                // This is the starting point for the relative distances that MouseMove computes.
                slider.oldPosition = new Vector(e.GetPosition(slider).X, e.GetPosition(slider).Y);
            }

            public void MouseMove(MixerSlider slider, MouseEventArgs e)
            {
                if (slider.isDragging)
                {
                    Vector newpos = new Vector(e.GetPosition(slider).X, e.GetPosition(slider).Y);
                    // x軸については無視する
                    if (newpos.Y != slider.oldPosition.Y)
                    {
                        // Old minus new makes an upward drag (smaller Y) positive, which raises
                        // the position. Example: moving from Y 100 to Y 90 gives delta.Y 10.
                        slider.delta = slider.oldPosition - newpos;

                        slider.oldPosition = newpos;

                        // Shift alone selects the fine mode in SetNewValue.
                        slider.SetNewValue(slider.delta.Y, Keyboard.Modifiers == ModifierKeys.Shift);
                    }
                }
            }

            public void MouseLeftButtonUp(MixerSlider slider, MouseButtonEventArgs e)
            {
                slider.ReleaseMouseCapture();
                slider.isDragging = false;

            }

            public void Render(MixerSlider slider, DrawingContext drawingContext)
            {
                // A disabled slider is drawn at half opacity. The track image sits at
                // RenderingOffset, scaled by Scale, and the rotated thumb image is drawn over it.
                double opacity = (slider.IsEnabled) ? 1.0 : 0.5;
                drawingContext.PushOpacity(opacity);
                var trackBrush = slider.Track as ImageBrush;
                if (trackBrush != null)
                {
                    drawingContext.DrawImage(
                        trackBrush.ImageSource,
                        new Rect(
                            slider.RenderingOffset.X,
                            slider.RenderingOffset.Y,
                            trackBrush.ImageSource.Width * slider.Scale,
                            trackBrush.ImageSource.Height * slider.Scale));
                }

                var thumbBrush = slider.Thumb as ImageBrush;
                if (thumbBrush != null)
                {
                    // The angle is in degrees and centred on the middle of the track. Example:
                    // with TrackLength 302, position 0 gives -151, position 151 gives 0 and
                    // position 302 gives +151.
                    Double angle = slider.currentPosition -
                                        (slider.TrackLength / 2);
                    Matrix matrix = new Matrix();
                    // The rotation pivots on RotationPoint, measured from RenderingOffset.
                    matrix.RotateAt(
                        angle,
                        slider.RenderingOffset.X + slider.RotationPoint.X,
                        slider.RenderingOffset.Y + slider.RotationPoint.Y);
                    MatrixTransform transform = new MatrixTransform(matrix);
                    drawingContext.PushTransform(transform);


                    drawingContext.DrawImage(
                        thumbBrush.ImageSource,
                        new Rect(
                            slider.RenderingOffset.X,
                            slider.RenderingOffset.Y,
                            thumbBrush.ImageSource.Width * slider.Scale,
                            thumbBrush.ImageSource.Height * slider.Scale));
                }
            }
        }
        /// <summary>
        /// The fader: the thumb slides vertically, the background is a solid colour, and ClickScope
        /// follows the thumb.
        /// </summary>
        private class VerticalSliderHandler : IMixerSliderHandler
        {
            /// <summary>
            /// Unlike the knob, this handler keeps the current TrackLength and RenderingOffset.
            /// workPosition is seeded from DefaultValue only if ProcessThumbPosition already has a
            /// handler when SliderType is switched.
            /// </summary>
            public VerticalSliderHandler(MixerSlider slider)
            {
                slider.isDragging = false;
                slider.Scale = 1;
                slider.OffsetLength = 0;
                slider.Velocity = new Vector(1, 1);
                if (slider.ProcessThumbPosition != null)
                {
                    slider.workPosition = slider.ProcessThumbPosition(slider, new ProcessThumbPositionEventArgs(slider.DefaultValue, slider.TrackLength));
                }
            }

            private void UpdateClickScope(MixerSlider slider)
            {
                Rect rect = slider.ClickScope;
                // Keeps the hit box on the thumb, and higher positions move it up. Example:
                // OffsetLength 0, TrackLength 200 and position 50 put its top at Y 150.
                rect.Y = slider.OffsetLength + slider.TrackLength - slider.currentPosition;
                slider.ClickScope = rect;
            }
            public void MouseLeftButtonDown(MixerSlider slider, MouseButtonEventArgs e)
            {
                // Double-clicks are left to the MouseDoubleClick handler.
                if (e.ClickCount > 1)
                {
                    return;
                }
                if (!slider.ClickScope.Contains(e.GetPosition(slider)))
                {
                    //ずれているので、位置を加算および調整し、クリック位置にマウスを移す
                    double mousePosition = slider.TrackLength - e.GetPosition(slider).Y + (slider.ClickScope.Height / 2);
                    // Moves the working position straight to the click. The thumb's centre lands
                    // under the pointer when OffsetLength is 0 and Velocity.Y is 1. Example:
                    // TrackLength 200, a click at Y 40 and thumb height 20 give 170, and the
                    // thumb's top then sits at 200 - 170 = 30. No capture or drag starts.
                    slider.SetNewValue(mousePosition - slider.workPosition, false);
                    return;
                }

                if (!slider.CaptureMouse())
                {
                    return;
                }

                if (e.ClickCount == 1)
                {
                    slider.isDragging = true;
                }

                // キーボードコントロールキーが押されていたらリセットする
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    slider.ResetValue();
                    slider.workPosition = slider.currentPosition;
                }
                else
                {
                    slider.workPosition = slider.currentPosition;
                }

                slider.oldPosition = new Vector(e.GetPosition(slider).X, e.GetPosition(slider).Y);
            }

            public void MouseMove(MixerSlider slider, MouseEventArgs e)
            {
                if (slider.isDragging)
                {
                    Vector newpos = new Vector(e.GetPosition(slider).X, e.GetPosition(slider).Y);
                    // x軸については無視する
                    if (newpos.Y != slider.oldPosition.Y)
                    {
                        slider.delta = slider.oldPosition - newpos;

                        slider.oldPosition = newpos;

                        slider.SetNewValue(slider.delta.Y, Keyboard.Modifiers == ModifierKeys.Shift);
                    }
                }
            }

            public void MouseLeftButtonUp(MixerSlider slider, MouseButtonEventArgs e)
            {
                slider.ReleaseMouseCapture();
                slider.isDragging = false;

            }

            public void Render(MixerSlider slider, DrawingContext drawingContext)
            {
                // ClickScope is recomputed on every render, so it follows currentPosition after
                // each value change.
                UpdateClickScope(slider);
                double opacity = (slider.IsEnabled) ? 1.0 : 0.5;
                drawingContext.PushOpacity(opacity);
                // The fader ignores Track. It paints only a SolidColorBrush Background, across the
                // whole control.
                var trackBrush = slider.Background as SolidColorBrush;
                if (trackBrush != null)
                {
                    drawingContext.DrawRectangle(
                        trackBrush,
                        null,
                        new Rect(0, 0, slider.ActualWidth, slider.ActualHeight));
                }

                var thumbBrush = slider.Thumb as ImageBrush;
                if (thumbBrush != null)
                {
                    drawingContext.DrawImage(
                        thumbBrush.ImageSource,
                        new Rect(
                            slider.ClickScope.X,
                            slider.ClickScope.Y,
                            thumbBrush.ImageSource.Width * slider.Scale,
                            thumbBrush.ImageSource.Height * slider.Scale));
                }

            }
        }
        #endregion

        /// <summary>
        /// True from a single-click press inside the hit area until the button is released.
        /// MouseMove acts only while it is set.
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// The accumulated drag position. Without Shift it can run past the track ends, and after
        /// such an overshoot the pointer must come back that far before the value moves again.
        /// </summary>
        private double workPosition;
        /// <summary>
        /// The track position of the current Value. MixerSlider_ValueChanged recomputes it, and
        /// both renderers read it.
        /// </summary>
        private double currentPosition;

        /// <summary>
        /// The last pointer position seen during a press or drag, in slider coordinates.
        /// </summary>
        private Vector oldPosition;
        private Vector delta;

        private IMixerSliderHandler handler;
        private TextBox valueTextBox;

        #region Property
        /// <summary>
        /// The value restored by a Ctrl+press, a double-click and disabling.
        /// </summary>
        public double DefaultValue { get; set; }
        public Point RenderingOffset { get; set; }
        /// <summary>
        /// The upper end of the position range; OffsetLength is the lower end.
        /// </summary>
        public double TrackLength { get; set; }
        public double OffsetLength { get; set; }
        /// <summary>
        /// Only Y is used. It scales drag distances, and Shift multiplies it by 0.1.
        /// </summary>
        public Vector Velocity { get; set; }
        /// <summary>
        /// Rounds the values that ProcessNewValue produces. It has no effect when no handler is
        /// attached.
        /// </summary>
        public bool IsIntegerValue { get; set; }

        public double Scale { get; set; }
        public MIDI.Section Section { get; set; }
        public byte Channel { get; set; }
        public byte Parameter { get; set; }

        public Type DataType { get { return typeof(double); } }
        /// <summary>
        /// Unboxes, so only a boxed double is accepted.
        /// </summary>
        public object Data
        {
            get { return this.Value; }
            set { this.Value = (double)value; }
        }

        public Brush Thumb
        {
            get { return (Brush)GetValue(ThumbProperty); }
            set { SetValue(ThumbProperty, value); }
        }

        public Brush Track
        {
            get { return (Brush)GetValue(TrackProperty); }
            set { SetValue(TrackProperty, value); }
        }

        public Point RotationPoint
        {
            get { return (Point)GetValue(RotationPointProperty); }
            set { SetValue(RotationPointProperty, value); }
        }

        /// <summary>
        /// The hit area for presses. The knob ignores presses outside it, while the fader jumps to
        /// them.
        /// </summary>
        public Rect ClickScope
        {
            get { return (Rect)GetValue(ClickScopeProperty); }
            set { SetValue(ClickScopeProperty, value); }
        }
        /// <summary>
        /// Run with the slider as its argument after a mouse-driven Value change or a committed
        /// text entry.
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        public MixerSliderType SliderType
        {
            get { return (MixerSliderType)GetValue(SliderTypeProperty); }
            set { SetValue(SliderTypeProperty, value); }
        }
        #endregion
        #region External Events
        /// <summary>
        /// Raised only by UpdateValue, so text entry and direct Value assignments do not raise it.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> NewValueChanged;
        /// <summary>
        /// The conversion events return a result. When several handlers are attached, the last
        /// one's return value is used.
        /// </summary>
        public event ProcessNewValueEventHandler ProcessNewValue;
        public event ProcessThumbPositionEventHandler ProcessThumbPosition;
        public event ConvertValueToTextEventHandler ConvertValueToText;
        public event ConvertTextToValueEventHandler ConvertTextToValue;
        public event TextChangedEventHandler TextChanged;
        #endregion
        #region Internal Event
        /// <summary>
        /// Copied to the text box's MaxLength only when the template is first applied.
        /// </summary>
        public int MaxTextLength { get; set; }
        /// <summary>
        /// A regex whose matches are removed from typed text. Null or empty turns the filtering
        /// off.
        /// </summary>
        public string ValidTextFormat { get; set; }
        /// <summary>
        /// Set when the text box gains keyboard focus, and consumed by the next mouse-up inside it.
        /// </summary>
        private bool followingGotFocus;
        #endregion

        #region DependencyProperty Define
        public static readonly DependencyProperty ThumbProperty =
            DependencyProperty.Register("Thumb", typeof(Brush), typeof(MixerSlider),
            new PropertyMetadata(null));
        public static readonly DependencyProperty TrackProperty =
            DependencyProperty.Register("Track", typeof(Brush), typeof(MixerSlider),
            new PropertyMetadata(null));
        public static readonly DependencyProperty RotationPointProperty =
            DependencyProperty.Register("RotationPoint", typeof(Point), typeof(MixerSlider),
            new PropertyMetadata(new Point { X = 0, Y = 0 }));
        public static readonly DependencyProperty ClickScopeProperty =
            DependencyProperty.Register("ClickScope", typeof(Rect), typeof(MixerSlider),
            new PropertyMetadata(new Rect { X = 0, Y = 0 }));
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(MixerSlider),
            new PropertyMetadata(null));
        /// <summary>
        /// Changing the type replaces the handler, which resets the shared settings its constructor
        /// touches, and then redraws.
        /// </summary>
        public static readonly DependencyProperty SliderTypeProperty =
            DependencyProperty.Register("SliderType", typeof(MixerSliderType), typeof(MixerSlider),
            new PropertyMetadata(MixerSliderType.Circular,
                (d, e) =>
                {
                    (d as MixerSlider).SetupSliderHandler((MixerSliderType)e.NewValue);
                    (d as MixerSlider).InvalidateVisual();
                }));

        #endregion

        public MixerSlider()
        {
            //設定値読み込むか、直接格納する。
            this.SmallChange = 0;
            // SmallChange and LargeChange serve as position thresholds in SetNewValue. SmallChange
            // 0 applies every movement, and LargeChange at MaxValue never limits a step.
            this.LargeChange = double.MaxValue;

            this.FocusVisualStyle = null;

            currentPosition = 0;
            // Matches the SliderType default, whose change callback does not run for the default
            // value.
            this.SetupSliderHandler(MixerSliderType.Circular);
            this.IsEnabledChanged += MixerSlider_IsEnabledChanged;
            this.ValueChanged += MixerSlider_ValueChanged;
        }

        /// <summary>
        /// Any type other than Vertical gets the rotary knob.
        /// </summary>
        private void SetupSliderHandler(MixerSliderType type)
        {
            switch (type)
            {
                case MixerSliderType.Vertical:
                    this.handler = new VerticalSliderHandler(this);
                    break;
                default:
                    this.handler = new CircularSlider(this);
                    break;
            }
        }

        private void MixerSlider_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Disabling snaps Value back to DefaultValue and sets currentPosition directly. This
            // also covers a Value that already equals DefaultValue, where no ValueChanged fires.
            // NewValueChanged and Command are not raised. Enabling only redraws.
            if (!(bool)e.NewValue)
            {
                this.Value = DefaultValue;
                if (ProcessThumbPosition != null)
                {
                    this.currentPosition = ProcessThumbPosition(this, new ProcessThumbPositionEventArgs(DefaultValue, TrackLength));
                }
                else
                {
                    this.currentPosition = DefaultValue;
                }
            }
            InvalidateVisual();
        }

        /// <summary>
        /// A write-only switch. Each true adds another subscription, and each false removes one.
        /// </summary>
        public bool DoubleClickEnable
        {
            set
            {
                if (value)
                {
                    this.MouseDoubleClick += MixerSlider_MouseDoubleClick;
                }
                else
                {
                    this.MouseDoubleClick -= MixerSlider_MouseDoubleClick;
                }
            }
        }

        #region override methods
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            handler.MouseLeftButtonDown(this, e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            handler.MouseMove(this, e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            handler.MouseLeftButtonUp(this, e);
        }

        protected void MixerSlider_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            // Ends any drag started by the first click. The value is reset only while the text box
            // lacks keyboard focus.
            isDragging = false;
            if (valueTextBox.IsKeyboardFocused != true)
            {
                ResetValue();
            }
        }

        private void ResetValue()
        {
            // Nothing happens when Value already equals DefaultValue. Otherwise DefaultValue is
            // turned into a position and then back into a value through UpdateValue. With
            // conversion handlers, the final Value is ProcessNewValue applied to
            // ProcessThumbPosition of DefaultValue, and NewValueChanged and Command follow.
            if (this.Value != this.DefaultValue)
            {
                if (ProcessThumbPosition != null)
                {
                    currentPosition = ProcessThumbPosition(this, new ProcessThumbPositionEventArgs(DefaultValue, TrackLength));
                }
                else
                {
                    currentPosition = DefaultValue;
                }
                UpdateValue(currentPosition);
            }
        }

        /// <summary>
        /// Applies a drag distance to workPosition and turns the result into a new Value.
        /// </summary>
        private void SetNewValue(double delta, bool isShiftKeyDown)
        {
            double vel = (isShiftKeyDown != true) ? Velocity.Y : this.Velocity.Y * 0.1;

            // In fine mode any overshoot is discarded first, so small moves act at once from the
            // nearest end.
            if (isShiftKeyDown)
            {
                if (workPosition > TrackLength)
                {
                    workPosition = TrackLength;
                }
                else if (workPosition < OffsetLength)
                {
                    workPosition = OffsetLength;
                }
            }

            // Example: with Velocity.Y 1, a delta of 10 moves 10 units, or 1 unit with Shift.
            workPosition += vel * delta;

            // Past either end the value is pinned to that end, while workPosition keeps its
            // overshoot.
            if (workPosition > TrackLength)
            {
                UpdateValue(TrackLength);
                return;
            }

            if (workPosition < OffsetLength)
            {
                UpdateValue(OffsetLength);
                return;
            }
            var distToTravel = Math.Abs(workPosition - currentPosition);

            // With the defaults, every move passes and LargeChange never caps it. If LargeChange
            // were 5 and the pointer got 12 units ahead, the value would advance only 5 units in
            // the direction of delta's sign.
            if (distToTravel >= SmallChange)
            {
                if (this.LargeChange < distToTravel)
                    UpdateValue(currentPosition + ((delta > 0) ? this.LargeChange : -this.LargeChange));
                else
                    UpdateValue(workPosition);
            }
        }

        /// <summary>
        /// Converts a track position into Value. Setting Value runs MixerSlider_ValueChanged first,
        /// so currentPosition and the text are already current when NewValueChanged and Command
        /// run.
        /// </summary>
        protected void UpdateValue(double position)
        {
            double oldValue = Value;

            if (ProcessNewValue != null)
            {
                if (IsIntegerValue)
                {
                    // Math.Round rounds halves to the nearest even number by default, so 2.5
                    // becomes 2 and 3.5 becomes 4.
                    this.Value = Math.Round(ProcessNewValue(this, new ProcessNewValueEventArgs(position, Minimum, TrackLength)));
                }
                else
                {
                    this.Value = ProcessNewValue(this, new ProcessNewValueEventArgs(position, Minimum, TrackLength));
                }
            }
            else
            {
                // Without a converter, the position itself becomes Value.
                this.Value = position;
            }

            // The comparison comes after the assignment, so a result that RangeBase coerces back
            // to the old value raises nothing.
            if (oldValue != Value)
            {
                if (NewValueChanged != null)
                {
                    NewValueChanged(this, new RoutedPropertyChangedEventArgs<double>(oldValue, Value));
                }
                ExecuteCommand();
            }
        }

        /// <summary>
        /// Runs for every Value change, whatever its source. It refreshes the text box once the
        /// template exists, recomputes currentPosition and redraws.
        /// </summary>
        private void MixerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (valueTextBox != null)
            {
                UpdateText(this.Value);
            }
            if (ProcessThumbPosition != null)
            {
                currentPosition = ProcessThumbPosition(this, new ProcessThumbPositionEventArgs(e.NewValue, TrackLength));
            }
            else
            {
                currentPosition = e.NewValue;
            }
            InvalidateVisual();
        }
        private void ExecuteCommand()
        {
            if (this.Command != null
                && this.Command.CanExecute(this))
            {
                this.Command.Execute(this);
            }
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            handler.Render(this, drawingContext);
        }
        #endregion
        #region Template

        public VerticalAlignment TextBoxAlignment
        {
            get { return (VerticalAlignment)GetValue(TextBoxAlignmentProperty); }
            set { SetValue(TextBoxAlignmentProperty, value); }
        }
        public static readonly DependencyProperty TextBoxAlignmentProperty =
            DependencyProperty.Register("TextBoxAlignment", typeof(VerticalAlignment), typeof(MixerSlider),
            new PropertyMetadata(VerticalAlignment.Center));

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Wiring happens only once, so later templates leave the existing text box reference
            // in place.
            if (valueTextBox != null)
            {
                return;
            }
            // The template must supply a TextBox named PART_TextBox, since the lines below use it
            // directly.
            valueTextBox = GetTemplateChild("PART_TextBox") as TextBox;

            UpdateText(this.Value);
            valueTextBox.MaxLength = MaxTextLength;
            valueTextBox.ContextMenu = null;
            valueTextBox.TextChanged += textBox_TextChanged;
            valueTextBox.KeyDown += textBox_KeyDown;
            valueTextBox.PreviewMouseUp += valueTextBox_PreviewMouseUp;
            valueTextBox.GotKeyboardFocus += valueTextBox_GotKeyboardFocus;
            valueTextBox.LostKeyboardFocus += valueTextBox_LostKeyboardFocus;
            // Puts the hit area 3 units below RenderingOffset.Y. The fader's renderer later
            // overwrites Y from the thumb position.
            var cs = ClickScope;
            cs.Y = RenderingOffset.Y + 3;
            ClickScope = cs;

            //see valueTextBox_PreviewMouseUp
        }

        private void valueTextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (followingGotFocus)
            {
                followingGotFocus = false;

                //MouseDownのハンドリングでは、 
                //deleteやkeyDownで消したテキストが、選択状態反映されないため、

                Action action = valueTextBox.SelectAll;
                // Deferred through the dispatcher so the selection is made after the text box
                // finishes its own mouse handling.
                Dispatcher.BeginInvoke(action);
            }
        }

        private void valueTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Selecting here covers focus gained by keyboard. The flag arranges a second, deferred
            // selection after the click that follows.
            valueTextBox.SelectAll();

            followingGotFocus = true;
        }

        private void valueTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Leaving the box commits the text.
            SetTextToValue(sender as TextBox);
        }

        private void UpdateText(double newValue)
        {
            // With a converter the given value is formatted; without one, Value is printed by
            // ToString using the current culture.
            if (ConvertValueToText != null)
            {
                this.valueTextBox.Text = ConvertValueToText(this, new ConvertValueToTextEventArgs(newValue));
            }
            else
            {
                this.valueTextBox.Text = Value.ToString();
            }
        }
        private void SetTextToValue(TextBox textBox)
        {
            if (ConvertTextToValue != null)
            {
                var newValue = ConvertTextToValue(this, new ConvertTextToValueEventArgs(Value, textBox.Text));
                // The result is clamped to the range before the comparison. Example: with Minimum
                // 0 and Maximum 100, text converted to 120 gives 100.
                if (newValue < Minimum)
                {
                    newValue = Minimum;
                }
                else if (newValue > Maximum)
                {
                    newValue = Maximum;
                }
                if (newValue != this.Value)
                {
                    this.Value = newValue;
                    this.ExecuteCommand();
                }
                else
                {
                    // When the value is unchanged, the text is rewritten from Value and what was
                    // typed is discarded.
                    UpdateText(Value);
                }
            }
            else
            {
                // Parsed with the current culture; text that is not a number only restores the
                // text. The command runs even if Value is unchanged.
                double newValue;
                if (double.TryParse(textBox.Text, out newValue))
                {
                    this.Value = newValue;
                    this.ExecuteCommand();
                }
                else
                {
                    UpdateText(Value);
                }
            }
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                // Enter and Escape both move focus to the slider. That triggers the commit in the
                // lost-focus handler, so Escape does not discard the typed text.
                this.Focus();
            }
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An attached TextChanged handler replaces the built-in filtering entirely.
            if (this.TextChanged != null)
            {
                TextChanged(sender, e);
                return;
            }
            if (ValidTextFormat != null && ValidTextFormat != "")
            {
                //文字削除時は、空欄であればリターンする
                if (e.Changes.Where(x => x.Offset == e.Changes.Max(p => p.Offset)).FirstOrDefault().RemovedLength > 0
                    && Regex.IsMatch(valueTextBox.Text, @"[inf]"))
                {
                    // The text is cleared when the change at the highest offset removed characters
                    // and the text contains any of the letters i, n or f.
                    valueTextBox.Text = "";
                    return;
                }

                // 無効な文字列が入力された場合は何もしない
                int oldCaretIndex = valueTextBox.CaretIndex;

                // Strips every match of ValidTextFormat. Assigning Text raises this handler again,
                // and that pass finds nothing to strip. Example: with the pattern [^0-9], typing a
                // into 12 leaves 12.
                string newText = Regex.Replace(valueTextBox.Text, ValidTextFormat, "");
                if (newText != valueTextBox.Text)
                {
                    valueTextBox.Text = newText;

                    // The caret steps back one place, matching one stripped character.
                    if (oldCaretIndex > 0)
                    {
                        valueTextBox.CaretIndex = oldCaretIndex - 1;
                    }
                }
            }
        }
        #endregion
    }
}
