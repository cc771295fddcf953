/*
 * Manages three memory slots that save and recall the mixer's parameter set, and drives the slot
 * LEDs held in MemoryState. A press on channel 0–2 loads that slot, or saves into it while the
 * blink timer runs. A press on any higher channel starts or stops that timer, which flashes all
 * LEDs. Loading disables user interaction and asks MixerParameter to read the slot. On success, it
 * sends the parameters over MIDI on the UI dispatcher and raises SelectMemoryChanged. An
 * ExfOnfError result shows an alert and keeps the slot in tempMemory, so EfxEnableCommand can
 * reload it with a chosen LoadActiion.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using Camel.Controls;
using Camel.DataManagement;
using Camel.DataManagement.D268;
using Camel.Alert;
using Camel.Converter;
using Camel.MIDI;
using CyvaVik;

namespace Camel.ViewModel
{
    public class MemoryViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// Slot count used by MemoryState and every loop. Command channels at or above it toggle
        /// the blink timer instead of selecting a slot.
        /// </summary>
        private const int numberOfMemories = 3;
        /// <summary>
        /// Marks currentMemory and tempMemory as having no slot. Since it never equals a slot
        /// index, the next LoadMemory of any slot goes ahead.
        /// </summary>
        private const int NoSelected = -1;

        private ICommand resetCommand;
        private ICommand memoryCommand;
        private ICommand efxEnableCommand;
        private DispatcherTimer BlinkTimer;
        /// <summary>
        /// Tick counter whose lowest bit alone matters: odd means all LEDs on.
        /// </summary>
        private int blinkState;
        /// <summary>
        /// The slot last loaded or saved successfully; LoadMemory compares against it to skip
        /// reloading the same slot.
        /// </summary>
        private int currentMemory;
        /// <summary>
        /// The slot whose load stopped at ExfOnfError, kept for the retry in EfxEnableCommand.
        /// </summary>
        private int tempMemory;

        public event MemoryEventHandler SelectMemoryPreviewChange;
        public event MemoryEventHandler SelectMemoryChanged;

        /// <summary>
        /// True from the start of a load until its queued completion runs on the UI thread, or
        /// until an error status clears it early. ResetMemorySelect does nothing while it is set.
        /// </summary>
        public bool IsWaitingMemoryLoad
        {
            get;
            set;
        }

        /// <summary>
        /// Set while a factory reset request is pending; within this class only the error delegate
        /// clears it.
        /// </summary>
        public bool IsWaitingFactoryReset
        {
            get;
            set;
        }

        /// <summary>
        /// One LED flag per slot. Entries are changed in place and the change is announced by name,
        /// because the array reference stays the same.
        /// </summary>
        public bool[] MemoryState
        {
            get;
            set;
        }

        public MemoryViewModel()
        {
            blinkState = 0;
            // A DispatcherTimer ticks on the dispatcher of the thread that created it, so
            // BlinkHandler can change bound state directly. The 500 ms interval gives a one-second
            // on-off cycle.
            this.BlinkTimer = new DispatcherTimer(DispatcherPriority.Normal);
            this.BlinkTimer.Tick += this.BlinkHandler;
            this.BlinkTimer.Interval = TimeSpan.FromMilliseconds(500);
            this.MemoryState = new bool[numberOfMemories] { false, false, false };
            this.currentMemory = NoSelected;
            this.tempMemory = NoSelected;
            this.OnPropertyChanged("MemoryState");
        }

        /// <summary>
        /// Clears blinking and the selection whenever the property named IsConnecting changes,
        /// whatever its new value.
        /// </summary>
        private void MIDIPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsConnecting")
            {
                this.StopBlinkAndResetSelect();
            }
        }

        public ICommand MemoryCommand
        {
            get
            {
                if (memoryCommand == null)
                {
                    memoryCommand = new RelayCommand(param =>
                    {
                        // param must be an IMixerControl. Its Channel picks the slot: for example,
                        // 1 selects slot 1, while 3 toggles blinking.
                        IMixerControl control = (IMixerControl)param;
                        if (control.Channel >= numberOfMemories)
                        {
                            KickBlinkTimer();
                        }
                        else
                        {
                            SelectMemory(control.Channel, LoadActiion.None);
                        }
                    }, param =>
                    {
                            return true;
                     });
                }
                
                return memoryCommand;
            }
        }

        public ICommand ResetCommand
        {
            get
            {
                if (resetCommand == null)
                {
                    resetCommand = new RelayCommand(param =>
                    {
                        // A Control whose Tag is not a string opens the FactoryReset alert; a
                        // string Tag sends the request. param must be a Control, because the
                        // result of the as-cast is dereferenced.
                        if (!((param as Control).Tag is String))
                        {
                            AlertWindow win = new AlertWindow(AlertWindowType.FactoryReset, this);
                            win.ShowDialog();
                        }
                        else
                        {
                            MIDIManager.ReceiveErrorDelegate receiveErrorDelegate = (errorStatus) =>
                            {
                                this.IsWaitingFactoryReset = false;
                                MainViewModel.Instance.SetUserInteractionEnabled(true);
                            };

                            // Interaction is disabled and the wait flag set before sending; the
                            // error delegate undoes both. No success delegates are passed here.
                            MainViewModel.Instance.SetUserInteractionEnabled(false);
                            this.IsWaitingFactoryReset = true;
                            MIDIManager.SharedMIDIManager.SendSysexFactoryResetRequest(null, null, receiveErrorDelegate);
                        }
                    }, param =>
                    {
                        return true;
                    });
                }
                
                return resetCommand;
            }
        }

        public ICommand EfxEnableCommand
        {
            get
            {
                if (efxEnableCommand == null)
                {
                    efxEnableCommand = new RelayCommand(param =>
                    {
                        if (param != null)
                        {
                            // Only the exact string "Cancel" picks DisableEfx; any other non-null
                            // parameter, string or not, picks DisableUpsampling.
                            string localParam = param as string;
                            if (localParam != null && localParam == "Cancel")
                            {
                                // To reload only others without Efx params, set DisableEfx to action.
                                SelectMemory(this.tempMemory, LoadActiion.DisableEfx);
                            }
                            else
                            {
                                // To reload only others without Upsampling params, set DisableUpsampling to action.
                                SelectMemory(this.tempMemory, LoadActiion.DisableUpsampling);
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

        /// <summary>
        /// Toggles blinking. Stopping restores the LEDs to show only currentMemory, or none if it
        /// is NoSelected. Starting resets blinkState, so the first tick turns all LEDs on.
        /// </summary>
        private void KickBlinkTimer()
        {
            if (this.BlinkTimer.IsEnabled)
            {
                this.BlinkTimer.Stop();
                for (int i = 0; i < numberOfMemories; i++) {
                    this.MemoryState[i] = this.currentMemory == i ? true : false;
                }
                this.OnPropertyChanged("MemoryState");
            }
            else
            {
                this.blinkState = 0;
                this.BlinkTimer.Start();
            }
        }

        /// <summary>
        /// blinkState 1 turns all LEDs on, 2 turns them off, 3 on again, and so on, with one
        /// notification per tick.
        /// </summary>
        private void BlinkHandler(object sender, EventArgs e)
        {
            this.blinkState++;
            //Set up LED on/off
            for (int i = 0; i < numberOfMemories; i++) {
                this.MemoryState[i] = ((this.blinkState & 1) == 1);
            }
            OnPropertyChanged("MemoryState");
        }

        /// <summary>
        /// Sends a slot press to SaveMemory while blinking, otherwise to LoadMemory. Result 0
        /// lights only slot ch and makes it current; 1 turns all LEDs off. Results -1 (deferred by
        /// the alert) and 2 (already selected) leave the LEDs and currentMemory unchanged.
        /// </summary>
        private void SelectMemory(int ch, LoadActiion action)
        {
            int result;
            if (this.BlinkTimer.IsEnabled)
            {
                this.BlinkTimer.Stop();
                result = SaveMemory(ch);
            }
            else
            {
                result = LoadMemory(ch, action);
            }
            // A successful load returns 0 while its MIDI sending is still queued, so ch is marked
            // current before that work finishes.
            if (result == 0)
            {
                this.currentMemory = ch;
                for (int i = 0; i < numberOfMemories; i++) {
                    this.MemoryState[i] = this.currentMemory == i ? true : false;
                }
                this.OnPropertyChanged("MemoryState");
            }
            else if (result == 1)
            {
                for (int i = 0; i < numberOfMemories; i++) {
                    this.MemoryState[i] = false;
                }
                this.OnPropertyChanged("MemoryState");
            }
        }

        /// <summary>
        /// Does nothing while a load is pending, so that load's selection survives. Otherwise it
        /// clears currentMemory and all LEDs, notifying only when asked.
        /// </summary>
        private void ResetMemorySelect(bool NeedPropertyChangedNotify)
        {
            if (this.IsWaitingMemoryLoad)
            {
                return;
            }
            this.currentMemory = NoSelected;
            for (int i = 0; i < numberOfMemories; i++) {
                this.MemoryState[i] = false;
            }
            if (NeedPropertyChangedNotify)
            {
                this.OnPropertyChanged("MemoryState");
            }
        }

        /// <summary>
        /// Skips the notification while blinking, because the next tick rewrites and publishes
        /// MemoryState anyway.
        /// </summary>
        public void ResetMemorySelect()
        {
            this.ResetMemorySelect(!this.BlinkTimer.IsEnabled);
        }

        /// <summary>
        /// Returns 0 on FileStatus.Complete. Any other status shows the write-failure alert and
        /// returns 1, matching the codes SelectMemory checks.
        /// </summary>
        private int SaveMemory(int ch)
        {
            FileStatus status = MixerParameter.SaveMemory(ch);
            if (status != FileStatus.Complete)
            {
                Alert.Alert.ShowFailedToWriteParamFile();
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Load memory
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="action">Action on receiving ON/OFF Error of a parameter.</param>
        /// <returns>0:No error, 1:Error, 2:Already selected</returns>
        private int LoadMemory(int ch, LoadActiion action)
        {
            int ret = 0;
            // Selecting the slot that is already current returns 2 without touching the store or
            // the UI.
            if (currentMemory != ch)
            {
                MainViewModel.Instance.SetUserInteractionEnabled(false);
                this.IsWaitingMemoryLoad = true;
                FileStatus status = MixerParameter.LoadMemory(ch, action);
                if (status == FileStatus.LoadError)
                {
                    MainViewModel.Instance.SetUserInteractionEnabled(true);
                    this.IsWaitingMemoryLoad = false;
                    Alert.Alert.ShowFailedToReadParamFile();
                    ret = 1;
                }
                else if (status == FileStatus.InvalidFile)
                {
                    MainViewModel.Instance.SetUserInteractionEnabled(true);
                    this.IsWaitingMemoryLoad = false;
                    Alert.Alert.ShowParamFileBroken();
                    ret = 1;
                }
                else if (status == FileStatus.ExfOnfError)
				{
					MainViewModel.Instance.SetUserInteractionEnabled(true);
					this.IsWaitingMemoryLoad = false;
					// Store a selected memory to use later.
					this.tempMemory = ch;
					// Show alert window with an option.
					AlertWindow win = new AlertWindow(AlertWindowType.Effect, this);
					win.ShowDialog();
                    // -1 leaves currentMemory as it was, so the retry for tempMemory through
                    // EfxEnableCommand passes the check above.
                    ret = -1;
                }
                else
                {
                    // Captured before sending; if auto gain is running, the worker waits one
                    // second before the parameters go out.
                    bool autoGainOperating = MixerParameter.AutoGainOperating();

                    // SelectMemoryPreviewChange fires synchronously before anything is sent, while
                    // SelectMemoryChanged fires only after sending, on the UI thread.
                    if (SelectMemoryPreviewChange != null)
                    {
                        this.SelectMemoryPreviewChange(this, new MemoryEventArgs(ch));
                    }

                    // Update Upsampling state
					if (action == LoadActiion.DisableUpsampling)
    					MIDIManager.SendParameterChange(MIDI.Section.CONTROL, 0, (byte)PrmControl.UPSAMPLING, 0);
                    
                    // The wait runs on a thread-pool thread so the UI stays responsive. The
                    // sending is marshalled back with Dispatcher.BeginInvoke, and only there is
                    // interaction re-enabled and IsWaitingMemoryLoad cleared.
                    ThreadPool.QueueUserWorkItem(objects =>
                    {
                        if (autoGainOperating)
                        {
                            Thread.Sleep(1000);
                        }

                        System.Windows.Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                        {
                            MIDIManager.SendMemoryParameters();

                            if (SelectMemoryChanged != null)
                            {
                                this.SelectMemoryChanged(this, new MemoryEventArgs(ch));
                            }

                            MainViewModel.Instance.SetUserInteractionEnabled(true);
                            this.IsWaitingMemoryLoad = false;
                        }));
                    });
                }
            }
            else
            {
                ret = 2;
            }
            return ret;
        }

        /// <summary>
        /// Stops blinking and clears the selection with notification, though a pending load still
        /// blocks the clear.
        /// </summary>
        public void StopBlinkAndResetSelect()
        {
            this.BlinkTimer.Stop();
            this.ResetMemorySelect(true);
        }
    }
}
