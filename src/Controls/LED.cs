/*
 * Extends Image with one bool dependency property, Onf, which defaults to false. The class itself
 * does not change its drawing when Onf changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Camel.Controls
{
    public class LED : Image
    {
        public static readonly DependencyProperty OnfProperty =
            DependencyProperty.Register("Onf", typeof(bool), typeof(LED), new PropertyMetadata(false));

        public LED() { }

        public bool Onf
        {
            get { return (bool)GetValue(OnfProperty); }
            set { SetValue(OnfProperty, value); }
        }
    }
}
