using System.Windows;
using System.Windows.Input;
using Camel.Controls;
using Camel.MIDI;
using Camel.Resource;
using Camel.ViewModel;

namespace Camel
{
    /// <summary>
    /// Asks before an action that changes another setting: a factory reset, upsampling (which
    /// turns the send effect off) or the send effect (which needs upsampling off). Execute hands
    /// the answer to the view model that opened it, in the form its command takes; either button
    /// closes the window.
    /// </summary>
    public partial class AlertWindow : Window
    {
        private AlertWindowType type;
        private PropertyNotifyBase viewModel;

        public AlertWindow(AlertWindowType type, PropertyNotifyBase viewModel)
        {
            InitializeComponent();

            this.type = type;
            this.viewModel = viewModel;
            // Owned by the main window, so MainViewModel.CloseDialogs closes it on a disconnect.
            Owner = Application.Current.MainWindow;

            switch (type)
            {
                case AlertWindowType.FactoryReset:
                    Title = LocalizeString.FactoryResetTitle;
                    DescriptionText.Text = LocalizeString.FactoryResetDescription;
                    ExecuteButton.Content = LocalizeString.FactoryResetExecute;
                    // A string Tag keeps this one open across a sample-rate change; the other two
                    // ask about upsampling, which a rate above 48 kHz turns off, so they close.
                    Tag = type.ToString();
                    break;
                case AlertWindowType.Upsampling:
                    Title = LocalizeString.UpsamplingTitle;
                    DescriptionText.Text = LocalizeString.UpsamplingDescription;
                    ExecuteButton.Content = LocalizeString.UpsamplingExecute;
                    break;
                default:
                    Title = LocalizeString.EfxEnableTitle;
                    DescriptionText.Text = LocalizeString.EfxEnableDescription;
                    ExecuteButton.Content = LocalizeString.EfxEnableExecute;
                    break;
            }
        }

        /// <summary>
        /// A string Tag on the sender tells each command that the user has confirmed.
        /// </summary>
        private void ExecuteButton_Click(object sender, RoutedEventArgs e)
        {
            switch (type)
            {
                case AlertWindowType.FactoryReset:
                    // ResetCommand takes a Control with a string Tag: this button.
                    (viewModel as MemoryViewModel)?.ResetCommand.Execute(ExecuteButton);
                    break;
                case AlertWindowType.Upsampling:
                    // UpsamplingCommand sends the Section, Channel and Parameter of its sender.
                    (viewModel as MainViewModel)?.UpsamplingCommand.Execute(new MixerButton
                    {
                        Tag = ExecuteButton.Tag,
                        Section = MIDI.Section.CONTROL,
                        Channel = 0,
                        Parameter = (byte)PrmControl.UPSAMPLING
                    });
                    break;
                default:
                    // The master view model takes the effect button, with its state before the
                    // click (off); the main and memory view models take any string but "Cancel"
                    // as "turn upsampling off".
                    if (viewModel is MasterViewModel)
                    {
                        EfxEnableCommand.Execute(new MixerButton
                        {
                            Tag = ExecuteButton.Tag,
                            IsChecked = false,
                            Section = MIDI.Section.EFX_SEND,
                            Channel = 0,
                            Parameter = (byte)PrmEfxSend.ONOFF
                        });
                    }
                    else
                    {
                        EfxEnableCommand.Execute(ExecuteButton.Tag);
                    }
                    break;
            }
            Close();
        }

        /// <summary>
        /// Only the effect alert reports Cancel: the main and memory view models then turn the
        /// effect off, and the master's ignores it. The other alerts just close.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (type == AlertWindowType.Effect)
            {
                EfxEnableCommand.Execute("Cancel");
            }
            Close();
        }

        /// <summary>
        /// The effect alert is opened by the main, memory or master view model; each has its own.
        /// </summary>
        private ICommand EfxEnableCommand
        {
            get
            {
                return (viewModel as MainViewModel)?.EfxEnableCommand
                    ?? (viewModel as MemoryViewModel)?.EfxEnableCommand
                    ?? (viewModel as MasterViewModel)?.EfxEnableCommand;
            }
        }
    }
}
