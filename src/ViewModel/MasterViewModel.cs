/*
 * Binds the mixer's master settings (send effect enable and type, effect return, mute and master
 * level) to the UI, storing each value in the static MixerParameter store. EfxEnable and EfxType
 * use index 0, while EfxReturn, Mute and MasterLevel use MixerParameter.GetMixerSection() as their
 * index. Each command writes the property, sends the stored value through MIDIManager and raises
 * ParameterChanged. EfxEnable is tied to upsampling on MainViewModel.Instance: it reads as off
 * while upsampling is on. Changing it through the command first turns upsampling off if it was on.
 */
using System.Windows.Input;
using System.Windows.Controls;
using Camel.Controls;
using Camel.ViewModel;
using Camel.DataManagement.D268;
using Camel.Converter;
using Camel.MIDI;
using CyvaVik;

namespace Camel.ViewModel
{
    public class MasterViewModel : PropertyNotifyBase
    {
        private ICommand efxEnableCommand;
        private ICommand efxTypeCommand;
        private ICommand efxReturnCommand;
        private ICommand muteCommand;
        private ICommand masterLevelCommand;

        public event ParameterChangeEventHandler ParameterChanged;

        /// <summary>
        /// Reports false whenever upsampling is enabled, whatever the stored flag says; the setter
        /// still writes the store.
        /// </summary>
        public bool EfxEnable
        {
            get
            {
                if (MainViewModel.Instance.UpsamplingEnabled)
                {
                    return false;
                }
                return DataConverter.ConvertUshortToBool(MixerParameter.GetSendEffectEnable(0));
            }

            set
            {
                MixerParameter.SetSendEffectEnable(0, DataConverter.ConvertBoolToUshort(value));
            }
        }

        public double EfxType
        {
            get
            {
                return MixerParameter.GetSendEffectType(0);
            }

            set
            {
                MixerParameter.SetSendEffectType(0, (ushort)value);
            }
        }

        /// <summary>
        /// Converts through DataConverter's Q8_6 routines in both directions, so the UI works with
        /// a double.
        /// </summary>
        public double EfxReturn
        {
            get
            {
                return DataConverter.ConvertQ8_6ToDouble(MixerParameter.GetEfxReturn(MixerParameter.GetMixerSection()));
            }

            set
            {
                MixerParameter.SetEfxReturn(MixerParameter.GetMixerSection(), DataConverter.ConvertDoubleToQ8_6(value));
            }
        }

        public bool Mute
        {
            get
            {
                return DataConverter.ConvertUshortToBool(MixerParameter.GetMasterMute(MixerParameter.GetMixerSection()));
            }

            set
            {
                MixerParameter.SetMasterMute(MixerParameter.GetMixerSection(), DataConverter.ConvertBoolToUshort(value));
            }
        }

        /// <summary>
        /// Uses the same Q8_6 conversion and mixer-section index as EfxReturn.
        /// </summary>
        public double MasterLevel
        {
            get
            {
                return DataConverter.ConvertQ8_6ToDouble(MixerParameter.GetMasterLevel(MixerParameter.GetMixerSection()));
            }

            set
            {
                MixerParameter.SetMasterLevel(MixerParameter.GetMixerSection(), DataConverter.ConvertDoubleToQ8_6(value));
            }
        }

        public MasterViewModel()
        {
        }

        /// <summary>
        /// Raises a change for all five properties so the UI re-reads the store.
        /// </summary>
        public void UpdateAllProperties()
        {
            OnPropertyChanged("EfxEnable");
            OnPropertyChanged("EfxType");
            OnPropertyChanged("EfxReturn");
            OnPropertyChanged("Mute");
            OnPropertyChanged("MasterLevel");
        }

        /// <summary>
        /// Needed because the EfxEnable getter depends on UpsamplingEnabled, which this class does
        /// not watch.
        /// </summary>
        public void UpdateEfxEnable()
        {
            OnPropertyChanged("EfxEnable");
        }

        #region Command

        public ICommand EfxEnableCommand
        {
            get
            {
                if (efxEnableCommand == null)
                {
                    efxEnableCommand = new RelayCommand(param =>
                    {
                        Control control = param as Control;
                        if (control == null)
                        {
                            return;
                        }

                        // A non-string Tag while upsampling is on shows the Effect alert and
                        // changes nothing. A string Tag, or upsampling being off, goes on to
                        // change the state.
                        if (!(control.Tag is string) && MainViewModel.Instance.UpsamplingEnabled)
                        {
                            {
                                AlertWindow win = new AlertWindow(AlertWindowType.Effect, this);
                                win.ShowDialog();
                            }
                        }
                        else
                        {
                            // Casts param directly, so the Control must also implement
                            // IMixerControl.
                            IMixerControl mixerControl = (IMixerControl)param;

                            if (param != null)
                            {
                                // Upsampling is switched off and its new stored value sent before
                                // the effect flag is written.
                                if (MainViewModel.Instance.UpsamplingEnabled)
                                {
                                    MainViewModel.UpdateUpsampling(false);
                                    MIDIManager.SendParameterChange(MIDI.Section.CONTROL, 0, (byte)PrmControl.UPSAMPLING, MixerParameter.GetUpsamplingEnabled());
                                }

                                // Data holds the current state, so the new value is its negation:
                                // true turns effects off and false turns them on. Without Data,
                                // the value comes from UpsamplingEnabled as it reads after the
                                // step above.
                                if (mixerControl.Data != null)
                                {
                                    EfxEnable = !(bool)mixerControl.Data;
                                }
                                else
                                {
                                    EfxEnable = !MainViewModel.Instance.UpsamplingEnabled;
                                }

                                // The value is read back for mixerControl.Channel, while the setter
                                // always writes index 0.
                                MIDIManager.SendParameterChange(mixerControl.Section, mixerControl.Channel, mixerControl.Parameter, MixerParameter.GetSendEffectEnable(mixerControl.Channel));
                                OnPropertyChanged("EfxEnable");

                                if (ParameterChanged != null)
                                {
                                    ParameterChanged(this, new ParameterChangeEventArgs(mixerControl.Section, mixerControl.Channel, mixerControl.Parameter));
                                }
                            }
                        }
                    }, param =>
                    {
                        return true;
                    });
                }
                
                return efxEnableCommand;
            }
        }

        public ICommand EfxTypeCommand
        {
            get
            {
                if (efxTypeCommand == null)
                {
                    efxTypeCommand = new RelayCommand(param =>
                    {
                        IMixerControl control = param as IMixerControl;
                        if (control != null)
                        {
                            double value = (double)control.Data;
                            // Data is unboxed as double and the EfxType setter truncates it to
                            // ushort; for example, 3.0 is stored as 3.
                            EfxType = value;
                            MIDIManager.SendParameterChange(control.Section, control.Channel, control.Parameter, MixerParameter.GetSendEffectType(control.Channel));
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
                
                return efxTypeCommand;
            }
        }

        public ICommand EfxReturnCommand
        {
            get
            {
                if (efxReturnCommand == null)
                {
                    efxReturnCommand = new RelayCommand(param =>
                    {
                        IMixerControl control = param as IMixerControl;
                        if (control != null)
                        {
                            double value = (double)control.Data;
                            EfxReturn = value;
                            // The sent value is GetEfxReturn at control.Channel, read raw, without
                            // the Q8_6 conversion the property applies.
                            MIDIManager.SendParameterChange(control.Section, control.Channel, control.Parameter, MixerParameter.GetEfxReturn(control.Channel));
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
                
                return efxReturnCommand;
            }
        }

        public ICommand MuteCommand
        {
            get
            {
                if (muteCommand == null)
                {
                    muteCommand = new RelayCommand(param =>
                    {
                        // param must be a non-null IMixerControl whose Data is a bool; otherwise
                        // the casts throw.
                        IMixerControl control = (IMixerControl)param;
                        bool value = (bool)control.Data;
                        // Data is the current mute state, so storing its negation toggles mute;
                        // for example, Data true stores false (unmuted).
                        Mute = !value;
                        MIDIManager.SendParameterChange(control.Section, control.Channel, control.Parameter, MixerParameter.GetMasterMute(control.Channel));
                        OnPropertyChanged("Mute");
                        if (ParameterChanged != null)
                        {
                            ParameterChanged(this, new ParameterChangeEventArgs(control.Section, control.Channel, control.Parameter));
                        }
                    }, param =>
                    {
                        return true;
                    });
                }
                
                return muteCommand;
            }
        }

        public ICommand MasterLevelCommand
        {
            get
            {
                if (masterLevelCommand == null)
                {
                    masterLevelCommand = new RelayCommand(param =>
                    {
                        IMixerControl control = (IMixerControl)param;
                        // Data is the new level in the UI's double scale; the setter converts it
                        // with ConvertDoubleToQ8_6.
                        double value = (double)control.Data;
                        MasterLevel = value;
                        MIDIManager.SendParameterChange(control.Section, control.Channel, control.Parameter, MixerParameter.GetMasterLevel(control.Channel));
                        if (ParameterChanged != null)
                        {
                            ParameterChanged(this, new ParameterChangeEventArgs(control.Section, control.Channel, control.Parameter));
                        }
                    }, param =>
                    {
                        return true;
                    });
                }
                
                return masterLevelCommand;
            }
        }

        #endregion

        /// <summary>
        /// Clear mute.
        /// </summary>
        /// <returns>true; ignored, false; not ignored.</returns>
        public bool ClearMute()
        {
            // Stays true unless master mute at index 0 was set and gets cleared. For example, a
            // stored mute of 1 is set to 0, sent and returns false; a stored 0 sends nothing and
            // returns true.
            bool isIgnored = true;

            // Mute
            if (MixerParameter.GetMasterMute(0) != 0)
            {
                MixerParameter.SetMasterMute(0, 0);
                // Sends the value read back from the store, which is 0 after the write above.
                MIDIManager.SendParameterChange(MIDI.Section.MASTER, (byte)0,
                    (byte)PrmMaster.MUTE,
                    MixerParameter.GetMasterMute(0)
                );
                OnPropertyChanged("Mute");
                isIgnored = false;
            }

            return isIgnored;
        }
    }
}
