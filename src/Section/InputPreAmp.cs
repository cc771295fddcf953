/*
 * Switches an input panel between a narrow and a wide layout from one PanelState property. Its
 * change callback shows or collapses nine input units and resizes both the inner stack and the
 * canvas in multiples of Input1's width, so Input1's width sets the unit size for the whole panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Camel.Section
{
    public partial class InputPreAmp : System.Windows.Controls.Canvas
    {
        #region Dependency Properties

        /// <summary>
        /// OpenPreAmp and FullOpen show SPDIF12 and ADAT1 to ADAT8 and make the layout 17 units
        /// wide. Every other state collapses them and makes it 8 units wide. The 9-unit difference
        /// matches the nine units toggled. For example, with Input1 at 40 wide the canvas goes from
        /// 320 to 680. Stack and canvas are both set so their widths stay equal.
        /// </summary>
        public static readonly DependencyProperty PanelStateProperty = DependencyProperty.Register("PanelState", typeof(PanelState), typeof(InputPreAmp), new PropertyMetadata(PanelState.OpenPreAmp, (d, e) =>
        {
            var input = (InputPreAmp)d;
            PanelState panelState = (PanelState)e.NewValue;

            if (panelState == PanelState.OpenPreAmp || panelState == PanelState.FullOpen)
            {
                input.SPDIF12.Visibility = Visibility.Visible;
                input.ADAT1.Visibility = Visibility.Visible;
                input.ADAT2.Visibility = Visibility.Visible;
                input.ADAT3.Visibility = Visibility.Visible;
                input.ADAT4.Visibility = Visibility.Visible;
                input.ADAT5.Visibility = Visibility.Visible;
                input.ADAT6.Visibility = Visibility.Visible;
                input.ADAT7.Visibility = Visibility.Visible;
                input.ADAT8.Visibility = Visibility.Visible;

                input.stack.Width = input.Input1.Width * 17;
                input.Width = input.Input1.Width * 17;
            }
            else
            {
                input.SPDIF12.Visibility = Visibility.Collapsed;
                input.ADAT1.Visibility = Visibility.Collapsed;
                input.ADAT2.Visibility = Visibility.Collapsed;
                input.ADAT3.Visibility = Visibility.Collapsed;
                input.ADAT4.Visibility = Visibility.Collapsed;
                input.ADAT5.Visibility = Visibility.Collapsed;
                input.ADAT6.Visibility = Visibility.Collapsed;
                input.ADAT7.Visibility = Visibility.Collapsed;
                input.ADAT8.Visibility = Visibility.Collapsed;

                input.stack.Width = input.Input1.Width * 8;
                input.Width = input.Input1.Width * 8;
            }
        }));

        #endregion

        #region Properties

        public PanelState PanelState
        {
            get { return (PanelState)GetValue(PanelStateProperty); }
            set { SetValue(PanelStateProperty, value); }
        }

        

        #endregion

        #region 생성자

        /// <summary>
        /// Setting PanelState after InitializeComponent lets the callback find its named parts. The
        /// callback runs only when the value differs from the registered OpenPreAmp default, so the
        /// layout it applies here depends on Default being a different value.
        /// </summary>
        public InputPreAmp()
        {
            this.InitializeComponent();
            PanelState = PanelState.Default;
        }
        #endregion
    }
}
