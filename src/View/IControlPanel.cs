/*
 * Interface whose implementers react to WPF window size changes.
 */
namespace Camel.View
{
    interface IControlPanel
    {
        void WindowSizeChanged(object sender, System.Windows.SizeChangedEventArgs e);
    }
}
