/*
 * Central view model for the mixer window, reached through a lazily created shared instance, that
 * owns five child view models and links them to the device and the stored mixer parameters. User
 * actions arrive as commands. These write to MixerParameter, send changes through MIDIManager and
 * then refresh the views. Device messages come back through ReceiveGlobalSetting,
 * ReceiveEditBuffer and ReceiveParamChange, which parse or validate the data and raise property
 * changes. A ParameterChanged event from any of the four editing child views clears the memory
 * selection, while a memory change refreshes every view. Sample rate, connection state and mixer
 * section decide which dialogs stay open and which output section stays selected.
 */
using Camel.Alert;
using Camel.Controls;
using Camel.Converter;
using Camel.DataManagement;
using Camel.DataManagement.D268;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using CyvaVik;

namespace Camel.ViewModel
{
    public class MainViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// Created on first read of Instance. The constructor is public, so only code that goes
        /// through Instance shares this object.
        /// </summary>
        private static MainViewModel instance = null;
        public static MainViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MainViewModel();
                }
                return instance;
            }
        }

        /// <summary>
        /// Two side-panel flags. The Panel property pairs index 0 with the pre-amp panel and index
        /// 1 with the computer panel.
        /// </summary>
        public bool[] PanelButtonState { get; set; }
        /// <summary>
        /// Holds 48 meter slots filled by UpdateLevelMeter: 46 taken straight from the device, and
        /// the last two holding the left and right meter of the selected output section.
        /// </summary>
        public ushort[] LevelMeterValue { get; set; }

        public bool PeakHold
        {
            get { return false; }
            set
            {
            }
        }
        /// <summary>
        /// Mirrors the stored ushort flag as a bool. The setter only changes the stored value and
        /// raises no change notice itself.
        /// </summary>
        public bool PowerManagementEnabled
        {
            get
            {
                return DataConverter.ConvertUshortToBool(MixerParameter.Instance.PowerManagementEnabled);
            }
            set
            {
                MixerParameter.Instance.PowerManagementEnabled = DataConverter.ConvertBoolToUshort(value);
            }
        }
        /// <summary>
        /// Has no setter, so ConnectionStateChanged raises its change notice when the link changes.
        /// </summary>
        public bool CanCommunication
        {
            get
            {
                return MIDIManager.SharedMIDIManager.CanCommunication;
            }
        }
        public bool UserInteractionEnabled { get; set; }
        /// <summary>
        /// Unlike the plain auto property, this raises the change notice. ReceiveEditBuffer uses it
        /// to enable interaction again after a factory reset.
        /// </summary>
        public void SetUserInteractionEnabled(bool state)
        {
            UserInteractionEnabled = state;
            OnPropertyChanged("UserInteractionEnabled");
        }
        public ControlViewModel ControlViewModel { get; private set; }
        public MemoryViewModel MemoryViewModel { get; private set; }
        public InputPreAmpViewModel InputPreAmpViewModel { get; private set; }
        public MixerViewModel MixerViewModel { get; private set; }
        public MasterViewModel MasterViewModel { get; private set; }

        /// <summary>
        /// Display names in the order of the MixerSection values, so a section number used as an
        /// index picks its name. CopyToMixerSectionList and CopyMixToCommand both depend on that
        /// order.
        /// </summary>
        List<string> mixerSectionList = new List<string>
        {
            "MAIN OUT & PHONES",
            "LINE OUT 1/2",
            "LINE OUT 3/4",
            "LINE OUT 5/6",
            "LINE OUT 7/8",
            "S/PDIF",
            "ADAT 1/2",
            "ADAT 3/4",
            "ADAT 5/6",
            "ADAT 7/8"
        };

        public MainViewModel()
        {
            // Both panel flags start false, which Panel reports as PanelState.Default.
            PanelButtonState = Enumerable.Repeat(false, 2).ToArray();
            MemoryViewModel = new MemoryViewModel();
            ControlViewModel = new ControlViewModel();
            InputPreAmpViewModel = new InputPreAmpViewModel();
            MixerViewModel = new MixerViewModel();
            MasterViewModel = new MasterViewModel();
            // All four share one handler, so a change reported by any of them clears the selected
            // memory in MemoryViewModel.
            ControlViewModel.ParameterChanged += ViewModel_ParameterChanged;
            InputPreAmpViewModel.ParameterChanged += ViewModel_ParameterChanged;
            MixerViewModel.ParameterChanged += ViewModel_ParameterChanged;
            MasterViewModel.ParameterChanged += ViewModel_ParameterChanged;
            // A memory preview change stops all auto gain, and a selected-memory change makes
            // every view re-read its values.
            MemoryViewModel.SelectMemoryPreviewChange += MemoryViewModel_SelectMemoryPreviewChange;
            MemoryViewModel.SelectMemoryChanged += SelectMemoryChange;

            // Goes through the setter so bound controls start enabled.
            SetUserInteractionEnabled(true);
            // Sized for 46 direct meter values plus one left/right pair for the selected output.
            LevelMeterValue = new ushort[48];
        }
        private void MemoryViewModel_SelectMemoryPreviewChange(object sender, MemoryEventArgs e)
        {
            InputPreAmpViewModel.StopAllAutoGain(true);
        }
        private void ViewModel_ParameterChanged(object sender, ParameterChangeEventArgs e)
        {
            MemoryViewModel.ResetMemorySelect();
        }
        /// <summary>
        /// Raises the two properties this class derives from MixerParameter, then asks each child
        /// view except MemoryViewModel to re-read all its values. Used after bulk changes: a memory
        /// change, a file load, a disconnect, an effect change or a full edit buffer.
        /// </summary>
        private void UpdateProperties()
        {
            OnPropertyChanged("UpsamplingEnabled");
            OnPropertyChanged("Phone2AssignedNumber");
            ControlViewModel.UpdateAllProperties();
            InputPreAmpViewModel.UpdateAllProperties();
            MixerViewModel.UpdateAllProperties();
            MasterViewModel.UpdateAllProperties();
        }
        private void SelectMemoryChange(object sender, MemoryEventArgs e)
        {
            UpdateProperties();
        }
        public string ApplicationName
        {
            get
            {
                return System.Windows.Application.ResourceAssembly.GetName().Name;
            }
        }
        public string ApplicationVersion
        {
            get
            {
                // If the assembly has no version, the text is only the prefix.
                return "Version." + System.Windows.Application.ResourceAssembly.GetName().Version?.ToString();
            }
        }
        public string DeviceVersion
        {
            get
            {
                // Empty while the device is disconnected.
                if (CanCommunication)
                {
                    return "Device Version." + MIDIManager.DeviceVersionString;
                }
                return "";
            }
        }
        public string CopyRight => ((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute))).Copyright;

        /// <summary>
        /// With sampleRateChanged false, every dialog owned by the main window closes. With true,
        /// only dialogs whose Tag is not a string close, and dialogs tagged with a string stay
        /// open.
        /// </summary>
        private void CloseDialogs(bool sampleRateChanged)
        {
            foreach (Window dialog in Application.Current.MainWindow.OwnedWindows)
            {
                string? alertType = dialog.Tag as string;

                if (!sampleRateChanged || alertType == null)
                {
                    dialog.Close();
                }
            }
        }
        /// <summary>
        /// On loss of the link, this closes every owned dialog, stops auto gain, stops memory
        /// blinking and resets the selection, resets the stored parameters and refreshes all views.
        /// The three connection-dependent properties are raised both on connect and on disconnect.
        /// </summary>
        public void ConnectionStateChanged()
        {
            if (CanCommunication == false)
            {
                CloseDialogs(false);
                InputPreAmpViewModel.StopAllAutoGain(false);
                MemoryViewModel.StopBlinkAndResetSelect();
                MixerParameter.Instance.Reset();
                UpdateProperties();
            }
            OnPropertyChanged("DeviceVersion");
            OnPropertyChanged("PowerManagementEnabled");
            OnPropertyChanged("CanCommunication");
        }
        /// <summary>
        /// Stored as an int in MixerParameter and cast to and from the enum. Setting it raises its
        /// own change and makes the Control, Mixer and Master views re-read their values; the
        /// pre-amp view is not refreshed here.
        /// </summary>
        public MixerSection MixerSection
        {
            get
            {                
                return (MixerSection)MixerParameter.GetMixerSection();
            }
            set
            {
                MixerParameter.SetMixerSection((int)value);
                OnPropertyChanged("MixerSection");
                ControlViewModel.UpdateAllProperties();
                MixerViewModel.UpdateAllProperties();
                MasterViewModel.UpdateAllProperties();
            }
        }
        /// <summary>
        /// Returns a new list of all section names without the current one, used as copy targets.
        /// For example, with MixerSection cast to 5, "S/PDIF" is removed and nine names remain. The
        /// removal relies on enum values matching the list order.
        /// </summary>
        public List<string> CopyToMixerSectionList
        {
            get
            {
                var list = new List<string>(mixerSectionList);
                list.RemoveAt((int)MixerSection);
                return list;
            }
        }
        /// <summary>
        /// Passes straight through to MixerParameter. The setter raises no change, so
        /// UpdateProperties or ReceiveEditBuffer raise it when needed.
        /// </summary>
        public int Phone2AssignedNumber
        {
            get
            {
                return MixerParameter.GetPhone2AssignedNumber();
            }
            set
            {
                MixerParameter.SetPhone2AssignedNumber(value);
            }
        }

        /// <summary>
        /// Both flags true gives FullOpen, only index 1 gives OpenComputer, only index 0 gives
        /// OpenPreAmp, and neither gives Default. PanelStateCommand raises the change after writing
        /// a flag.
        /// </summary>
        public PanelState Panel
        {
            get
            {
                if (PanelButtonState[0] && PanelButtonState[1])
                {
                    return PanelState.FullOpen;
                }
                else if (!PanelButtonState[0] && PanelButtonState[1])
                {
                    return PanelState.OpenComputer;
                }
                else if (PanelButtonState[0] && !PanelButtonState[1])
                {
                    return PanelState.OpenPreAmp;
                }
                else
                {
                    return PanelState.Default;
                }

            }
        }
        public uint SampleRate => MixerParameter.GetSampleRate();

        /// <summary>
        /// Runs when the device reports a new sample rate through ReceiveParamChange. Above 48000
        /// Hz it closes dialogs not tagged with a string and may move the mixer back to the main
        /// output section.
        /// </summary>
        protected void UpdateSampleRate()
        {
            if (SampleRate > 48000)
            {
                CloseDialogs(true);

                // The checks compare enum order. ADAT 5/6 and later fall back above 48000, and
                // ADAT 3/4 and later fall back above 96000. For example, at 96000 ADAT 5/6 moves
                // to MainOut while ADAT 3/4 stays; at 192000 ADAT 3/4 moves as well.
                if (MixerSection >= Camel.MixerSection.ADAT56)
                {
                    MixerSection = Camel.MixerSection.MainOut;
                    OnPropertyChanged("MixerSection");
                }
                else if(MixerSection >= Camel.MixerSection.ADAT34 && SampleRate > 96000)
                {
                    MixerSection = Camel.MixerSection.MainOut;
                    OnPropertyChanged("MixerSection");
                }
            }
            // Raised on every rate change, since UpsamplingEnabled reads false above 48000
            // whatever is stored.
            OnPropertyChanged("UpsamplingEnabled");
            OnPropertyChanged("SampleRate");
            MasterViewModel.UpdateEfxEnable();
            MixerViewModel.UpdateAllProperties();
        }
        /// <summary>
        /// Reads false above 48000 Hz regardless of the stored flag. The setter stores the flag and
        /// raises the change but sends nothing to the device.
        /// </summary>
        public bool UpsamplingEnabled
        {
            get
            {
                if (SampleRate > 48000)
                {
                    return false;
                }
                return DataConverter.ConvertUshortToBool(MixerParameter.GetUpsamplingEnabled());
            }
            set
            {
                MixerParameter.SetUpsamplingEnabled(DataConverter.ConvertBoolToUshort(value));
                OnPropertyChanged("UpsamplingEnabled");
            }
        }

        private ICommand fileCommand;
        public ICommand FileCommand
        {
            get
            {
                if (fileCommand == null)
                {
                    // The parameter picks the action: "Open", "Save" or "SaveAs". Any other value,
                    // or a non-string, does nothing, and status values not tested below show no
                    // message.
                    fileCommand = new RelayCommand(param =>
                    {
                        string? type = param as string;
                        if (type == "Open")
                        {
                            var result = MixerParameter.Load();
                            // A completed load is sent to the device as a whole memory; then the
                            // views refresh and the memory selection clears.
                            if (result == FileStatus.Complete)
                            {
                                MIDIManager.SendMemoryParameters();
                                UpdateProperties();
                                MemoryViewModel.ResetMemorySelect();
                            }
                            else if (result == FileStatus.ConnectionError)
                            {
                                Camel.Alert.Alert.ShowDeviceNotConnected();
                            }
                            else if (result == FileStatus.ExfOnfError)
                            {
                                // An effect conflict while loading opens a modal effect alert that
                                // receives this view model.
                                AlertWindow alertWindow = new AlertWindow(AlertWindowType.Effect, this);
                                alertWindow.ShowDialog();
                            }
                            else if (result == FileStatus.LoadError)
                            {
                                Camel.Alert.Alert.ShowFailedToReadParamFile();
                            }
                            else if (result == FileStatus.InvalidFile)
                            {
                                Camel.Alert.Alert.ShowFileBroken();
                            }
                        }
                        else if (type == "Save")
                        {
                            var result = MixerParameter.Save();
                            if (result == FileStatus.ConnectionError)
                            {
                                Camel.Alert.Alert.ShowDeviceNotConnected();
                            }
                            else if (result == FileStatus.SaveError)
                            {
                                Camel.Alert.Alert.ShowFailedToWriteFile();
                            }
                        }
                        else if (type == "SaveAs")
                        {
                            var result = MixerParameter.SaveAs();
                            if (result == FileStatus.ConnectionError)
                            {
                                Camel.Alert.Alert.ShowDeviceNotConnected();
                            }
                            else if (result == FileStatus.SaveError)
                            {
                                Camel.Alert.Alert.ShowFailedToWriteFile();
                            }
                        }
                    },
                    param => true
                    );
                }
                return fileCommand;
            }
        }
        private ICommand efxEnableCommand;
        public ICommand EfxEnableCommand
        {
            get
            {
                if (efxEnableCommand == null)
                {
                    // "Cancel" turns off send effect 0. Any other non-null parameter clears
                    // upsampling locally and sends 0 for CONTROL UPSAMPLING. In both cases the
                    // whole memory is then resent and the views refreshed.
                    efxEnableCommand = new RelayCommand(param =>
                    {
                        // A null parameter leaves everything unchanged.
                        if (param != null)
                        {
                            string? type = param as string;
                            if (type != null && type == "Cancel")
                            {
                                MixerParameter.SetSendEffectEnable(0, 0);
                            }
                            else
                            {
                                MixerParameter.SetUpsamplingEnabled(0);
                                MIDIManager.SendParameterChange(Camel.MIDI.Section.CONTROL, 0, (byte)Camel.MIDI.PrmControl.UPSAMPLING, 0);
                            }
                            MIDIManager.SendMemoryParameters();
                            UpdateProperties();
                            MemoryViewModel.ResetMemorySelect();
                        }
                    },
                    param => true
                    );
                }
                return efxEnableCommand;
            }
        }
        private ICommand panelStateCommand;
        public ICommand PanelStateCommand
        {
            get
            {
                if (panelStateCommand == null)
                {
                    // Expects an IMixerControl whose Channel is 0 or 1 and whose Data is a bool;
                    // the casts and the array index depend on that.
                    panelStateCommand = new RelayCommand(param =>
                    {
                        IMixerControl control = (IMixerControl)param;
                        PanelButtonState[control.Channel] = (bool)control.Data;
                        OnPropertyChanged("Panel");
                    },
                    param => true
                    );
                }
                return panelStateCommand;
            }
        }

        private ICommand copyMixToCommand;
        public ICommand CopyMixToCommand
        {
            get
            {
                if (copyMixToCommand == null)
                {
                    // The target is looked up by name in the full section list, so its index is
                    // the section number even though the dialog lists only the other sections.
                    // Both the input and playback mixes of the current section are copied, then
                    // only the target section is sent to the device. Nothing happens until an item
                    // is selected, and the dialog closes after the copy.
                    copyMixToCommand = new RelayCommand(param =>
                    {
                        if(param is CopyMixToWindow win)
                        { 
                            string? parameter = win.CopyMixToListBox.SelectedItem as string;
                            if (parameter != null)
                            {
                                int copyTo = mixerSectionList.IndexOf(parameter);
                                int copyFrom = MixerParameter.Instance.Mixer.MixerSection;
                                // Example: with current section 0 and target "ADAT 1/2", copyTo is
                                // 6, so Output[6] takes the values of Output[0] in both mixes.
                                MixerParameter.Instance.Mixer.Input.Output[copyTo].CopyFrom(MixerParameter.Instance.Mixer.Input.Output[copyFrom]);
                                MixerParameter.Instance.Mixer.Playback.Output[copyTo].CopyFrom(MixerParameter.Instance.Mixer.Playback.Output[copyFrom]);
                                MIDIManager.SendMixerSectionParameters(copyTo);
                                MemoryViewModel.ResetMemorySelect();
                                win.Close();
                            }
                        }
                    },
                    param => true
                    );
                }
                return copyMixToCommand;
            }
        }

        private ICommand clearCommand;
        public ICommand ClearCommand
        {
            get
            {
                if (clearCommand == null)
                {
                    // Accepts "Peaks", "Solos" or "Mutes"; other strings and non-strings do
                    // nothing.
                    clearCommand = new RelayCommand(param =>
                    {
                        string? parameter = param as string;
                        if (parameter != null)
                        {
                            if (parameter == "Peaks")
                            {
                                // Clearing peaks only raises a change notice for PeakHold; no
                                // stored value changes.
                                OnPropertyChanged("PeakHold");
                            }
                            else if (parameter == "Solos")
                            {
                                if (MixerViewModel.ClearSolos() == false)
                                {
                                    MemoryViewModel.ResetMemorySelect();
                                }
                            }
                            else if (parameter == "Mutes")
                            {
                                // Both clear calls always run, even when the first returns false,
                                // and the memory selection resets if either of them returned
                                // false.
                                bool isIgnored = true;
                                if (MixerViewModel.ClearMutes() == false)
                                {
                                    isIgnored = false;
                                }
                                if (MasterViewModel.ClearMute() == false)
                                {
                                    isIgnored = false;
                                }
                                if (isIgnored == false)
                                {
                                    MemoryViewModel.ResetMemorySelect();
                                }
                            }
                        }
                    },
                    param => true
                    );
                }
                return clearCommand;
            }
        }

        private ICommand powerManagementCommand;
        public ICommand PowerManagementCommand
        {
            get
            {
                if (powerManagementCommand == null)
                {
                    powerManagementCommand = new RelayCommand(param =>
                    {
                        // Only a CheckBox parameter is acted on. Its checked state is sent to the
                        // device as CONTROL OFFMODE_SETTING, and the stored PowerManagementEnabled
                        // value is not written here.
                        if (param is System.Windows.Controls.CheckBox box)
                        {
                            MIDIManager.SendParameterChange(Camel.MIDI.Section.CONTROL, 0, (byte)Camel.MIDI.PrmControl.OFFMODE_SETTING, DataConverter.ConvertBoolToUshort((bool)box.IsChecked));
                        }
                    },
                    param => true
                    );
                }
                return powerManagementCommand;
            }
        }
        /// <summary>
        /// Lets static code set the flag on the shared instance. The property setter stores the
        /// value and raises the change but sends nothing.
        /// </summary>
        static public void UpdateUpsampling(bool state)
        {
            Instance.UpsamplingEnabled = state;
        }
        private ICommand upsamplingCommand;
        public ICommand UpsamplingCommand
        {
            get
            {
                if (upsamplingCommand == null)
                {
                    upsamplingCommand = new RelayCommand(param =>
                    {
                        // When the control's Tag is not a string and effects are on, the
                        // upsampling alert is shown instead of a toggle. A string Tag skips this
                        // check.
                        if(((param as System.Windows.Controls.Control).Tag is string) == false && MasterViewModel.EfxEnable)
                        {
                            AlertWindow alertWindow = new AlertWindow(AlertWindowType.Upsampling, this);
                            alertWindow.ShowDialog();                           
                        }
                        else
                        {
                            if (param is IMixerControl control)
                            {
                                // Toggles from the value the getter reports, then sends the new
                                // value using the control's own section, channel and parameter
                                // numbers. The master view then recomputes its effect state.
                                UpsamplingEnabled = !UpsamplingEnabled;
                                MIDIManager.SendParameterChange(control.Section, control.Channel, control.Parameter, DataConverter.ConvertBoolToUshort(UpsamplingEnabled));
                                OnPropertyChanged("UpsamplingEnabled");
                                MasterViewModel.UpdateEfxEnable();
                            }
                        }
                    },
                    param => true
                    );
                }
                return upsamplingCommand;
            }
        }
        private ICommand phone2AssignCommand;
        public ICommand Phone2AssignCommand
        {
            get
            {
                if (phone2AssignCommand == null)
                {
                    // The parameter must be a boxed int. It is stored locally, sent as CONTROL
                    // PHONES2_SELECT, and clears the memory selection.
                    phone2AssignCommand = new RelayCommand(param =>
                    {
                        int iValue = (int)param;
                        Phone2AssignedNumber = iValue;
                        MIDIManager.SendParameterChange(Camel.MIDI.Section.CONTROL, 0, (byte)Camel.MIDI.PrmControl.PHONES2_SELECT, (ushort)iValue);
                        MemoryViewModel.ResetMemorySelect();
                    },
                    param => true
                    );
                }
                return phone2AssignCommand;
            }
        }

        /// <summary>
        /// Only the level meters are taken from global settings.
        /// </summary>
        public void ReceiveGlobalSetting(GlobalSetting_t globalSetting)
        {
            UpdateLevelMeter(globalSetting);
        }
        private void UpdateLevelMeter(GlobalSetting_t globalSetting)
        {
            for (int i = 0; i < globalSetting.numberOfLvMtrVal; i++)
            {
                // Values 0 to 45 are copied one to one. From index 46 the device data holds one
                // left/right pair per output section, and only the pair for the selected section
                // is copied into slots 46 and 47, after which the loop ends. Example: section 3
                // gives sourceIndex 52, so values 52 and 53 fill slots 46 and 47. With 46 or fewer
                // values reported, slots 46 and 47 keep their old contents.
                if (i < 46)
                {
                    LevelMeterValue[i] = globalSetting.lvMtrVal[i];
                }
                else
                {
                    // Get the selected output system from the MixerParameter
                    int selectedOutput = MixerParameter.Instance.Mixer.MixerSection;    // 0 (master) to 9 (ADAT7/8)
                    int sourceIndex = 46 + selectedOutput * 2;

                    // Izquierda
                    LevelMeterValue[46] = globalSetting.lvMtrVal[sourceIndex];
                    // Derecha
                    LevelMeterValue[47] = globalSetting.lvMtrVal[sourceIndex + 1];
                    break;
                }
            }
            OnPropertyChanged("LevelMeterValue");
        }
        /// <summary>
        /// A full edit buffer replaces the stored parameters. The properties this class reads from
        /// them and every child view are then refreshed.
        /// </summary>
        public void ReceiveEditBuffer(EditBuffer_t editBuffer)
        {
            MixerParameter.ParseEditBuffer(editBuffer);
            OnPropertyChanged("SampleRate");
            OnPropertyChanged("PowerManagementEnabled");
            OnPropertyChanged("Phone2AssignedNumber");
            UpdateProperties();

            // A pending factory reset finishes here: the memory selection clears, PeakHold is
            // re-read, the wait flag is cleared and user interaction is enabled again.
            if (MemoryViewModel.IsWaitingFactoryReset)
            {
                MemoryViewModel.ResetMemorySelect();
                OnPropertyChanged("PeakHold");
                MemoryViewModel.IsWaitingFactoryReset = false;
                Instance.SetUserInteractionEnabled(true);
            }
        }
        public void ReceiveParamChange(EditBufferUnit_t editBufferUnit)
        {
            // The value is validated before any section handler sees it.
            editBufferUnit.paramValue = MIDIManager.ValidatingParameterValue(editBufferUnit);
            Camel.MIDI.Section section = (Camel.MIDI.Section)editBufferUnit.section;
            switch (section)
            {
                case Camel.MIDI.Section.PREAMP:
                // En caso de recibir un cambio no esperado por memoria ó un Gain ó Touch Sence, es éste programa que lo envió y tiene que notificarlo
                if (MemoryViewModel.IsWaitingMemoryLoad == false 
                    && InputPreAmpViewModel.ReceiveParamChange(editBufferUnit) != 0)
                {
                    // Reset only when no memory load is pending and the pre-amp view returns
                    // non-zero for this change.
                    MemoryViewModel.ResetMemorySelect();
                }    
                break;

                case Camel.MIDI.Section.EXTR_SETTING:
                // UpdateSampleRate runs only when ReceiveSampleRate returns true for this unit.
                if (MixerParameter.ReceiveSampleRate(editBufferUnit))
                {
                    UpdateSampleRate();
                }  
                break;

                case Camel.MIDI.Section.CONTROL:
                // Of the CONTROL parameters, only LOCK_STATUS is handled here. Other sections are
                // ignored.
                if (editBufferUnit.paramNumber == (byte)Camel.MIDI.PrmControl.LOCK_STATUS)
                {
                    ControlViewModel.UpdateClockSourceState(editBufferUnit.paramValue);
                }
                break;
            }
        }

    }
}
