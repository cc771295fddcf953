/*
 * A three-position slide switch control whose State is set by clicking or dragging inside a fixed
 * hit area, and which is drawn as one of six bitmaps from the resource folder in Dir. The mouse
 * handlers turn the pointer's X position into Left, Center or Right by thirds of the width. Each
 * real change of State runs Command with the control as its parameter and invalidates the visual.
 * Rendering picks the bitmap for State and LEDOnf, and also moves thumbRect onto the drawn thumb,
 * so the thumb hit test follows the last render.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace Camel.Controls
{
    /// <summary>
    /// スライドスイッチを実装するコントロール
    /// </summary>
    public class SlideSwitch : Control, IMixerControl
    {
        #region 依存関係プロパティ
        // Command依存関係プロパティ
        public static readonly DependencyProperty CommandProperty
           = DependencyProperty.Register(
              "Command",
              typeof(ICommand),
              typeof(SlideSwitch),
              new PropertyMetadata(null)
           );

        // State依存関係プロパティ
        public static readonly DependencyProperty StateProperty
           = DependencyProperty.Register(
              "State",
              typeof(SwitchState),
              typeof(SlideSwitch),
              new PropertyMetadata(
                 SwitchState.Center,
                 (d, e) => (d as SlideSwitch)
                    .OnValueChange(
                       (SwitchState)e.OldValue,
                       (SwitchState)e.NewValue)
              )
           );

        // LEDOnf依存関係プロパティ
        public static readonly DependencyProperty LEDOnfProperty
           = DependencyProperty.Register(
              "LEDOnf",
              typeof(bool),
              typeof(SlideSwitch),
              new PropertyMetadata(
                 false,
                 (d, e) => (d as SlideSwitch).InvalidateVisual()
              )
           );
        #endregion

        /// <summary>
        /// Base pack URI of the switch bitmaps; GetImageUri appends a file name such as
        /// LeftOff.png.
        /// </summary>
        private const string Dir = "pack://application:,,,/UAC-8 MixEfx;component/Resources/Images/SlideSwitch/";

        public double Scale {
            get;
            set;
        }

        public MIDI.Section Section {
            get;
            set;
        }

        public byte Channel {
            get;
            set;
        }

        public byte Parameter {
            get;
            set;
        }

        public Type DataType
        {
            get { return typeof(int); }
        }

        /// <summary>
        /// The setter casts the object back to SwitchState and goes through the same change
        /// callback as State.
        /// </summary>
        public object Data
        {
            get { return this.State; }
            set { this.State = (SwitchState)value; }
        }

        public SlideSwitch()
        {
            this.Scale = 1.0;
            this.Section = MIDI.Section.NONE;
            this.Channel = 0;
            this.Parameter = 0;
            // Starting at Left differs from the metadata default Center, so the change callback
            // runs InvalidateVisual here.
            this.State = SwitchState.Left;
            // Hit areas are in unscaled units; thumbRect starts at the Left thumb position (X = 6)
            // that GetImageUri also uses.
            this.ClickScope = new Rect(4, 4, 31, 13);
            this.thumbRect = new Rect(6, 5, 11, 11);
            // Redraws on enable changes because OnRender dims the control and the LED bitmap is
            // suppressed while disabled.
            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(this.SlideSwitch_IsEnabledChanged);
        }

        private void SlideSwitch_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.InvalidateVisual();
        }

        #region プロパティ
        // Command依存関係プロパティへの実アクセスメソッドを実装します
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        
        // State依存関係プロパティへの実アクセスメソッドを実装します
        public SwitchState State
        {
            get { return (SwitchState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        // LEDOnf依存関係プロパティへの実アクセスメソッドを実装します
        public bool LEDOnf
        {
            get { return (bool)GetValue(LEDOnfProperty); }
            set { SetValue(LEDOnfProperty, value); }
        }    
        #endregion

        /// <summary>
        /// 依存関係プロパティの連動して、
        /// ビジュアルを更新するメソッド
        /// </summary>
        protected void OnValueChange(SwitchState OldValue, SwitchState NewValue)
        {
            this.InvalidateVisual();
        }

        #region マウスイベント処理
        // クリック可能領域
        private Rect ClickScope;
        // ドラッグ中かどうか
        private bool isDragging;
        // Thumb領域
        private Rect thumbRect;

        /// <summary>
        /// Maps X to a position by thirds of ActualWidth: with a width of 39, X above 26 gives
        /// Right, X above 13 gives Center, and anything else gives Left; exact boundaries fall to
        /// the lower side.
        /// </summary>
        private void UpdateStateWithPosition(Point position)
        {
            SwitchState s;

            // 座標よりスイッチの位置を計算
            if (position.X > this.ActualWidth * 2 / 3)
            {
                s = SwitchState.Right;
            }
            else if (position.X > this.ActualWidth * 1 / 3)
            {
                s = SwitchState.Center;
            }
            else
            {
                s = SwitchState.Left;
            }

            // スイッチの位置を更新
            if (this.State != s)
            {
                // Command runs only on an actual change, so a drag within one third fires it once;
                // passing the control lets a handler read Section, Channel, Parameter and Data.
                this.State = s;
                if (this.Command != null && this.Command.CanExecute(this))
                {
                    this.Command.Execute(this);
                }
            }
        }
        
        /// <summary>
        /// A press outside ClickScope is ignored; a press on the thumb starts a drag, and a press
        /// elsewhere jumps straight to the pressed third.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // クリック可能エリア外なら、なにもしない
            if (!this.ClickScope.Contains(e.GetPosition(this)))
            {
                return;
            }

            // Thumb上をクリックしたら、ドラッグ可能にする
            if (this.thumbRect.Contains(e.GetPosition(this)))
            {
                // A drag starts only if capture succeeds, so OnMouseMove keeps receiving events
                // after the pointer leaves the control.
                if(!this.CaptureMouse()){ 
                    return;
                }
                this.isDragging = true;
                return;
            }

            this.UpdateStateWithPosition(e.GetPosition(this));
        }

        /// <summary>
        /// Release always clears capture and the drag flag, even after a press that started no
        /// drag.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            this.ReleaseMouseCapture();
            this.isDragging = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // ドラッグ中   
            if (!this.isDragging)
            {
                return;
            }
  
            this.UpdateStateWithPosition(e.GetPosition(this));
        }
        #endregion

        #region 描画処理
        /// <summary>
        /// Besides building the URI, this sets thumbRect.X to 6, 14 or 22 for Left, Center or
        /// Right, keeping the thumb hit area under the drawn thumb.
        /// </summary>
        protected Uri GetImageUri()
        {
            string imageUri;
            switch (this.State)
            {
                case SwitchState.Center:
                    this.thumbRect.X = 14;
                    imageUri = Dir + "CenterOff.png";
                    break;
                case SwitchState.Right:
                    this.thumbRect.X = 22;
                    imageUri = Dir + "RightOff.png";
                    break;
                default:
                    this.thumbRect.X = 6;
                    imageUri = Dir + "LeftOff.png";
                    break;
            }

            if (this.IsEnabled && this.LEDOnf)
            {
                // Swaps the suffix, so CenterOff.png becomes CenterOn.png.
                imageUri = imageUri.Replace("Off.png", "On.png");
            }

            return new Uri(imageUri, UriKind.Absolute);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double opacity = this.IsEnabled ? 1.0 : 0.5;

            drawingContext.PushOpacity(opacity);

            // A new BitmapImage is built each render and stretched to the full actual size.
            BitmapImage img = new BitmapImage(GetImageUri());
            drawingContext.DrawImage(img, new Rect(0, 0, this.ActualWidth, this.ActualHeight));
        }
        #endregion
    }
}
