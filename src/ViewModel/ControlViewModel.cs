/*
 * Exposes the clock source, clock lock state and loop-back switch as bindable properties whose
 * values live in MixerParameter. The commands store the new value, raise the property notification
 * and send a MIDI parameter change, and the loop-back command also raises ParameterChanged.
 * UpdateClockSourceState applies an incoming lock state to the store and refreshes bindings
 * without sending anything back.
 */
using System.Windows;
using System.Windows.Input;

using Camel.Controls;
using Camel.Converter;
using Camel.DataManagement.D268;
using Camel.MIDI;
using CyvaVik;

namespace Camel.ViewModel
{
    public class ControlViewModel : PropertyNotifyBase
    {
        #region -- Event --
        /// <summary>
        /// Only the loop-back command raises this event.
        /// </summary>
        public event ParameterChangeEventHandler ParameterChanged;
        #endregion
        #region -- Command --
        private ICommand clockSourceCommand;
        private ICommand loopBackCommand;
        #endregion

        #region -- Initialize & Destructor --
        public ControlViewModel()
            : base()
        {

        }
        #endregion

        #region -- Public Method --
        /// <summary>
        /// Lets bound controls re-read all three values after the underlying store has changed in
        /// bulk.
        /// </summary>
        public void UpdateAllProperties()
        {
            OnPropertyChanged("ClockSource");
            OnPropertyChanged("ClockSourceIsLocked");
            OnPropertyChanged("LoopBack");
        }
        #endregion

        #region -- Propertys --
        public ClockSource ClockSource
        {
            get { return (ClockSource)MixerParameter.GetClockSource(); }
            set { MixerParameter.SetClockSource((ushort)value); }
        }
        public bool ClockSourceIsLocked
        {
            get { return DataConverter.ConvertUshortToBool(MixerParameter.GetIsClockSourceLocked()); }
            set { MixerParameter.SetIsClockSourceLocked(DataConverter.ConvertBoolToUshort(value)); }
        }
        public bool LoopBack
        {
            // Loop-back is read from and written to channel 0 only.
            get { return DataConverter.ConvertUshortToBool(MixerParameter.GetLoopBack(0)); }
            set { MixerParameter.SetLoopBack(0, DataConverter.ConvertBoolToUshort(value)); }
        }
        #endregion

        #region -- Command --
        private ICommand ClockSourceExecute()
        {
            // Created once on first access, and the property hands out that same instance
            // afterwards.
            if (clockSourceCommand == null)
            {
                clockSourceCommand = new RelayCommand(
                    param =>
                    {
                        // The parameter must be a boxed ushort; unboxing any other type throws
                        // InvalidCastException.
                        ushort value = (ushort)param;
                        this.ClockSource = (ClockSource)value;
                        OnPropertyChanged("ClockSource");
                        // Sends the clicked value on the CONTROL section, channel 0, as a clock
                        // source change.
                        MIDIManager.SendParameterChange(MIDI.Section.CONTROL, 0, (byte)PrmControl.CHANGE_CLK_SOURCE, value);
                    },
                    param => true
                );
            }
            return clockSourceCommand;
        }

        private ICommand LoopBackExecute()
        {
            if (loopBackCommand == null)
            {
                loopBackCommand = new RelayCommand(
                    param =>
                    {
                        IMixerControl mixerControl = (IMixerControl)param;
                        // The control's Data must be a boxed bool.
                        bool value = (bool)mixerControl.Data;
                        LoopBack = value;
                        // The value sent is read back from the store for the control's own
                        // channel.
                        MIDIManager.SendParameterChange(mixerControl.Section, mixerControl.Channel, mixerControl.Parameter, MixerParameter.GetLoopBack(mixerControl.Channel));
                        OnPropertyChanged("LoopBack");

                        // Listeners are told after the MIDI message has been sent.
                        if (ParameterChanged != null)
                            ParameterChanged(this, new ParameterChangeEventArgs(mixerControl.Section, mixerControl.Channel, mixerControl.Parameter));
                    },
                    param => true
                );
            }
            return loopBackCommand;
        }

        public ICommand ClockSourceCommand { get { return ClockSourceExecute(); } }
        public ICommand LoopBackCommand { get { return LoopBackExecute(); } }
        #endregion

        #region -- Midi Update --
        /// <summary>
        /// Stores a lock state received from the device and refreshes the binding, without echoing
        /// a message back.
        /// </summary>
        public void UpdateClockSourceState(ushort state)
        {
            MixerParameter.SetIsClockSourceLocked(state);
            OnPropertyChanged("ClockSourceIsLocked");
        }
        #endregion
    }
}
