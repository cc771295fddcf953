/*
 * Exposes each channel's input preamp settings (InputGain, AutoGain, GainMargin, Phantom, HiZ,
 * Locut and Phase) as indexers over the static MixerParameter store. It also turns UI actions and
 * incoming edit-buffer values into changes to that store. The nested accessor classes hold no
 * state of their own: each indexer reads or writes MixerParameter for the given channel,
 * converting between ushort and double, bool or enum values. Each command follows one path: write
 * the store, send the stored value through MIDIManager, raise PropertyChanged for the accessor
 * name, then raise ParameterChanged. ReceiveParamChange and the Update methods take the opposite
 * path, writing values that arrived from outside and only notifying bindings.
 */
using System.Windows.Input;
using Camel.Controls;
using Camel.Converter;
using Camel.DataManagement.D268;
using Camel.MIDI;
using CyvaVik;

namespace Camel.ViewModel
{
    public class InputPreAmpViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// Reads return the stored gain widened to double. Writes cast the double to ushort, which
        /// truncates toward zero, so 12.9 is stored as 12.
        /// </summary>
        public class GainAccessor
        {
            public double this[int ch]
            {
                get
                {
                    return MixerParameter.GetInputGain(ch);
                }

                set
                {
                    MixerParameter.SetInputGain(ch, (ushort)value);
                }
            }
        }

        /// <summary>
        /// Casts the stored ushort straight to BlinkState and back, so the numbers in the store
        /// must match the enum's underlying values.
        /// </summary>
        public class AutoGainAccessor
        {
            public BlinkState this[int ch]
            {
                get
                {
                    return (BlinkState)MixerParameter.GetAutoGain(ch);
                }

                set
                {
                    MixerParameter.SetAutoGain(ch, (ushort)value);
                }
            }
        }

        /// <summary>
        /// Maps the stored gain margin to SwitchState by a plain numeric cast in both directions,
        /// so values pass through unchanged as numbers.
        /// </summary>
        public class GainMarginAccessor
        {
            public SwitchState this[int ch]
            {
                get
                {
                    return (SwitchState)MixerParameter.GetGainMargin(ch);
                }

                set
                {
                    MixerParameter.SetGainMargin(ch, (ushort)value);
                }
            }
        }

        /// <summary>
        /// Phantom, HiZ, Locut and Phase all share this pattern: the stored ushort is turned into a
        /// bool and back through DataConverter.
        /// </summary>
        public class PhantomAccessor
        {
            public bool this[int ch]
            {
                get
                {
                    return DataConverter.ConvertUshortToBool(MixerParameter.GetPhantom(ch));
                }

                set
                {
                    MixerParameter.SetPhantom(ch, DataConverter.ConvertBoolToUshort(value));
                }
            }
        }

        public class HiZAccessor
        {
            public bool this[int ch]
            {
                get
                {
                    return DataConverter.ConvertUshortToBool(MixerParameter.GetHiZ(ch));
                }

                set
                {
                    MixerParameter.SetHiZ(ch, DataConverter.ConvertBoolToUshort(value));
                }
            }
        }

        public class LocutAccessor
        {
            public bool this[int ch]
            {
                get
                {
                    return DataConverter.ConvertUshortToBool(MixerParameter.GetLocut(ch));
                }

                set
                {
                    MixerParameter.SetLocut(ch, DataConverter.ConvertBoolToUshort(value));
                }
            }
        }

        public class PhaseAccessor
        {
            public bool this[int ch]
            {
                get
                {
                    return DataConverter.ConvertUshortToBool(MixerParameter.GetInputPhase(ch));
                }

                set
                {
                    ushort phase = DataConverter.ConvertBoolToUshort(value);
                    MixerParameter.SetInputPhase(ch, phase);
                    // SPDIF phase is kept as a pair. Setting phase on Constants.ChannelSPDIF also
                    // writes channel ChannelSPDIF + 1 with the same value, while the getter reads
                    // only the first of the two.
                    if (ch == Constants.ChannelSPDIF)
                    {
                        MixerParameter.SetInputPhase(ch + 1, phase);
                    }
                }
            }
        }

        /// <summary>
        /// Each command field starts null and is created on the first read of its property, so
        /// every later read returns the same RelayCommand instance.
        /// </summary>
        private ICommand gainCommand;
        private ICommand autoGainCommand;
        private ICommand gainMarginCommand;
        private ICommand hiZCommand;
        private ICommand locutCommand;
        private ICommand phaseCommand;
        private ICommand phantomCommand;

        /// <summary>
        /// Raised after a command has changed the store and sent MIDI. It carries section, channel
        /// and parameter, but not the new value.
        /// </summary>
        public event ParameterChangeEventHandler ParameterChanged;

        /// <summary>
        /// Set once in the constructor. UI bindings index into these objects; for example,
        /// InputGain[3] reads channel 3 from MixerParameter.
        /// </summary>
        public InputPreAmpViewModel.GainAccessor InputGain
        {
            get;
            set;
        }

        public InputPreAmpViewModel.AutoGainAccessor AutoGain
        {
            get;
            set;
        }

        public InputPreAmpViewModel.GainMarginAccessor GainMargin
        {
            get;
            set;
        }

        public HiZAccessor HiZ
        {
            get;
            set;
        }

        public LocutAccessor Locut
        {
            get;
            set;
        }

        public InputPreAmpViewModel.PhaseAccessor Phase
        {
            get;
            set;
        }

        public PhantomAccessor Phantom
        {
            get;
            set;
        }

        public InputPreAmpViewModel()
        {
            InputGain = new GainAccessor();
            AutoGain = new AutoGainAccessor();
            GainMargin = new GainMarginAccessor();
            HiZ = new HiZAccessor();
            Locut = new LocutAccessor();
            Phase = new PhaseAccessor();
            Phantom = new PhantomAccessor();
        }

        /// <summary>
        /// The accessor objects themselves never change, so raising a change for every accessor
        /// name is what makes bindings re-read all channels through the indexers.
        /// </summary>
        public void UpdateAllProperties()
        {
            OnPropertyChanged("InputGain");
            OnPropertyChanged("AutoGain");
            OnPropertyChanged("HiZ");
            OnPropertyChanged("Locut");
            OnPropertyChanged("Phase");
            OnPropertyChanged("Phantom");
            OnPropertyChanged("GainMargin");
        }

        #region Command

        public ICommand GainCommand
        {
            get
            {
                if (this.gainCommand == null)
                {
                    // The parameter is expected to be an IMixerControl; for anything else the
                    // action does nothing.
                    this.gainCommand = new RelayCommand(param =>
                    {
                        IMixerControl control = param as IMixerControl;
                        if (control != null)
                        {
                            // Data is unboxed as double, so a control that stores any other boxed
                            // type there throws InvalidCastException. The value sent over MIDI is
                            // read back from the store, which means after truncation to ushort.
                            double gain = (double)control.Data;
                            MixerParameter.SetInputGain(control.Channel, (ushort)gain);
                            MIDIManager.SendParameterChange(control.Section, control.Channel, control.Parameter, MixerParameter.GetInputGain(control.Channel));
                            OnPropertyChanged("InputGain");
                            if (ParameterChanged != null)
                            {
                                ParameterChanged(this, new ParameterChangeEventArgs(control.Section, control.Channel, control.Parameter));
                            }
                        }
                    }, param =>
                    {
                        // Always executable; this holds for every command in this class.
                        return true;
                    });
                }
                
                return gainCommand;
            }
        }

        public ICommand AutoGainCommand
        {
            get
            {
                if (autoGainCommand == null)
                {
                    autoGainCommand = new RelayCommand(param =>
                    {
                        IMixerControl control = param as IMixerControl;
                        if (control != null)
                        {
                            // Toggles rather than sets: Stop becomes Low and any other BlinkState
                            // value becomes Stop. So a press starts auto gain when stopped and
                            // cancels it otherwise, and control.Data is ignored.
                            BlinkState state = AutoGain[control.Channel];
                            AutoGain[control.Channel] = state == BlinkState.Stop ? BlinkState.Low : BlinkState.Stop;
                            // The sent value is the new state read back through the accessor and
                            // cast to ushort.
                            MIDIManager.SendParameterChange(control.Section, control.Channel, control.Parameter, (ushort)AutoGain[control.Channel]);
                            OnPropertyChanged("AutoGain");

                            if (ParameterChanged != null)
                            {
                                ParameterChanged(this, new ParameterChangeEventArgs(control.Section, control.Channel, control.Parameter));
                            }
                        }
                    }, param => { return true; });
                }
                
                return autoGainCommand;
            }
        }

        public ICommand GainMarginCommand
        {
            get
            {
                if (gainMarginCommand == null)
                {
                    gainMarginCommand = new RelayCommand(param =>
                    {
                        IMixerControl control = param as IMixerControl;
                        if (control != null)
                        {
                            // Here Data carries the wanted SwitchState itself, while Phantom, HiZ,
                            // Locut and Phase commands carry a bool.
                            SwitchState state = (SwitchState)control.Data;
                            GainMargin[control.Channel] = state;
                            MIDIManager.SendParameterChange(control.Section, control.Channel, control.Parameter, MixerParameter.GetGainMargin(control.Channel));
                            OnPropertyChanged("GainMargin");

                            if (ParameterChanged != null)
                            {
                                ParameterChanged(this, new ParameterChangeEventArgs(control.Section, control.Channel, control.Parameter));
                            }
                        }
                    }, param =>
                    {
                        return true;
                    });
                }
                
                return gainMarginCommand;
            }
        }

        public ICommand PhantomCommand
        {
            get
            {
                if (phantomCommand == null)
                {
                    phantomCommand = new RelayCommand(param =>
                    {
                        IMixerControl control = param as IMixerControl;
                        if (control != null)
                        {
                            // Data is the new bool and is stored as is. The converted ushort read
                            // back from the store is what goes out over MIDI.
                            bool value = (bool)control.Data;
                            Phantom[control.Channel] = value;
                            MIDIManager.SendParameterChange(control.Section, control.Channel, control.Parameter, MixerParameter.GetPhantom(control.Channel));
                            OnPropertyChanged("Phantom");
                            if (ParameterChanged != null)
                            {
                                ParameterChanged(this, new ParameterChangeEventArgs(control.Section, control.Channel, control.Parameter));
                            }
                        }
                    }, param =>
                    {
                        return true;
                    });
                }
                
                return phantomCommand;
            }
        }

        public ICommand HiZCommand
        {
            get
            {
                if (hiZCommand == null)
                {
                    hiZCommand = new RelayCommand(param =>
                    {
                        IMixerControl control = param as IMixerControl;
                        if (control != null)
                        {
                            bool value = (bool)control.Data;
                            HiZ[control.Channel] = value;
                            MIDIManager.SendParameterChange(control.Section, control.Channel, control.Parameter, MixerParameter.GetHiZ(control.Channel));
                            OnPropertyChanged("HiZ");
                            if (ParameterChanged != null)
                            {
                                ParameterChanged(this, new ParameterChangeEventArgs(control.Section, control.Channel, control.Parameter));
                            }
                        }
                    }, param =>
                    {
                        return true;
                    });
                }
                
                return hiZCommand;
            }
        }

        public ICommand LocutCommand
        {
            get
            {
                if (locutCommand == null)
                {
                    locutCommand = new RelayCommand(param =>
                    {
                        IMixerControl control = param as IMixerControl;
                        if (control != null)
                        {
                            bool value = (bool)control.Data;
                            Locut[control.Channel] = value;
                            MIDIManager.SendParameterChange(control.Section, control.Channel, control.Parameter, MixerParameter.GetLocut(control.Channel));
                            OnPropertyChanged("Locut");
                            if (ParameterChanged != null)
                            {
                                ParameterChanged(this, new ParameterChangeEventArgs(control.Section, control.Channel, control.Parameter));
                            }
                        }
                    }, param =>
                    {
                        return true;
                    });
                }
                
                return locutCommand;
            }
        }

        public ICommand PhaseCommand
        {
            get
            {
                if (phaseCommand == null)
                {
                    phaseCommand = new RelayCommand(param =>
                    {
                        IMixerControl control = param as IMixerControl;
                        if (control != null)
                        {
                            bool value = (bool)control.Data;
                            Phase[control.Channel] = value;
                            // The extra argument is true only for Constants.ChannelSPDIF, the
                            // channel whose phase setter also writes the next channel.
                            MIDIManager.SendParameterChange(control.Section, control.Channel, control.Parameter, MixerParameter.GetInputPhase(control.Channel), control.Channel == Constants.ChannelSPDIF);
                            OnPropertyChanged("Phase");
                            if (ParameterChanged != null)
                            {
                                ParameterChanged(this, new ParameterChangeEventArgs(control.Section, control.Channel, control.Parameter));
                            }
                        }
                    }, param =>
                    {
                        return true;
                    });
                }
                
                return phaseCommand;
            }
        }

        #endregion

        /// <summary>
        /// Each Update method handles a value that arrived as an edit-buffer unit. It writes the
        /// store and notifies bindings, but neither sends MIDI nor raises ParameterChanged, so
        /// nothing is echoed back.
        /// </summary>
        public void UpdateInputGain(EditBufferUnit_t editBufferUnit)
        {
            MixerParameter.SetInputGain(editBufferUnit.channel, editBufferUnit.paramValue);
            OnPropertyChanged("InputGain");
        }

        public void UpdateAutoGain(EditBufferUnit_t editBufferUnit)
        {
            MixerParameter.SetAutoGain(editBufferUnit.channel, editBufferUnit.paramValue);
            OnPropertyChanged("AutoGain");
        }

        public void UpdateHiZ(EditBufferUnit_t editBufferUnit)
        {
            // HiZ and Phantom go through their accessors, turning paramValue into a bool and back.
            // Gain and auto gain write the raw paramValue.
            this.HiZ[editBufferUnit.channel] = DataConverter.ConvertUshortToBool(editBufferUnit.paramValue);
            OnPropertyChanged("HiZ");
        }

        public void UpdatePhantom(EditBufferUnit_t editBufferUnit)
        {
            Phantom[editBufferUnit.channel] = DataConverter.ConvertUshortToBool(editBufferUnit.paramValue);
            OnPropertyChanged("Phantom");
        }

        /// <summary>
        /// Dispatches an edit-buffer unit by paramNumber. It returns 0 only for AUTO and 1 for
        /// every other number, including numbers no case handles, which change nothing. For
        /// example, GAIN updates the store and returns 1.
        /// </summary>
        public int ReceiveParamChange(EditBufferUnit_t editBufferUnit)
        {
            switch (editBufferUnit.paramNumber)
            {
                case (byte)PrmPreAmp.GAIN:
                    this.UpdateInputGain(editBufferUnit);
                    break;
                case (byte)PrmPreAmp.AUTO:
                    this.UpdateAutoGain(editBufferUnit);
                    return 0;
                case (byte)PrmPreAmp.HI_Z:
                    this.UpdateHiZ(editBufferUnit);
                    break;
                case (byte)PrmPreAmp.PHANTOM:
                    this.UpdatePhantom(editBufferUnit);
                    break;
            }
            return 1;
        }

        /// <summary>
        /// Sets every channel from 0 to GetNumberOfAutoGains() - 1 whose stored auto gain is
        /// nonzero to BlinkState.Stop. Channels already at 0 are skipped, both in the store and in
        /// MIDI sending.
        /// </summary>
        public void StopAllAutoGain(bool needSendCommand)
        {
            for (int i = 0; i < MixerParameter.GetNumberOfAutoGains(); i++)
            {
                if (MixerParameter.GetAutoGain(i) != 0)
                {
                    AutoGain[i] = BlinkState.Stop;
                    if (needSendCommand)
                    {
                        // Sends a literal 0 in the PREAMP section with the AUTO parameter, using
                        // the loop index as the channel.
                        MIDIManager.SendParameterChange(MIDI.Section.PREAMP, (byte)i, (byte)PrmPreAmp.AUTO, 0);
                    }
                }
            }
            // Notifies once after the loop, even when no channel changed.
            OnPropertyChanged("AutoGain");
        }
    }
}
