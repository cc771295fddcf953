// SCRATCH: throwaway stubs so the tree compiles while the program's own pieces are written. Delete when replaced.
using System.Windows;
namespace Camel
{
    public class AlertWindow : Window { public AlertWindow(AlertWindowType t, PropertyNotifyBase vm) { } }
    public class CopyMixToWindow : Window { public System.Windows.Controls.ListBox CopyMixToListBox; }
    public class AboutWindow : Window { }
    public class SettingWindow : Window { }
}
namespace Camel.Section
{
    public static class SliderUtility
    {
        public static double ConvertPositionToLinearValue(double c, double l, double r) => 0;
        public static double ConvertLinearValueToPosition(double v, double r, double t) => 0;
        public static double ConvertPositionToCurvedValue1(double c, double l) => 0;
        public static double ConvertCurvedValueToPosition1(double v, double t) => 0;
        public static double ConvertPositionToCurvedValue2(double c, double l) => 0;
        public static double ConvertCurvedValueToPosition2(double v, double t) => 0;
        public static string ConvertLevelValueToText(double v) => "";
        public static double ConvertTextToValue(double c, string t) => 0;
        public static string ConvertDoubleToPanString(double v) => "";
        public static double ConvertPanStringToDouble(string t) => 0;
    }
}
