// SCRATCH: throwaway stubs so the tree compiles while the program's own pieces are written. Delete when replaced.
using System.Windows;
namespace Camel
{
    public class AlertWindow : Window { public AlertWindow(AlertWindowType t, PropertyNotifyBase vm) { } }
    public class CopyMixToWindow : Window { public System.Windows.Controls.ListBox CopyMixToListBox; }
    public class AboutWindow : Window { }
    public class SettingWindow : Window { }
}
