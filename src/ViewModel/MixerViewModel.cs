/*
 * Binds the mixer's channel controls to the static MixerParameter store and sends each change as a
 * MIDI parameter change through MIDIManager.SendParameterChange. A command takes an IMixerControl
 * and writes its Data through one of eleven stateless accessor objects. It then sends the stored
 * value or one chosen for solo handling, and raises OnPropertyChanged and ParameterChanged. A
 * Section at or above MIDI.Section.PLAYBACK_MAIN selects the playback mixer, whose messages mostly
 * go to both the channel and channel + 1. Input messages mostly carry a flag set from c.Channel ==
 * Constants.ChannelSPDIF. Mute and solo share state, so while any solo is set, mute clicks become
 * solo changes. ClearSolos and ClearMutes reset whole mixers.
 */
using System.Windows.Input;
using Camel.MIDI;
using Camel.DataManagement.D268;
using Camel.Controls;
using Camel.Converter;
using CyvaVik;

namespace Camel.ViewModel
{
    /// <summary>
    /// Holds no channel data itself. All values live in MixerParameter, so separate instances see
    /// and change the same state.
    /// </summary>
    public class MixerViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// Raised after a command has updated storage and sent MIDI, carrying the control's own
        /// Section, Channel and Parameter. ClearSolos, ClearMutes and UpdateAllProperties do not
        /// raise it.
        /// </summary>
        public event ParameterChangeEventHandler ParameterChanged;

        /// <summary>
        /// Each of these is a stateless indexer over MixerParameter. Commands raise
        /// OnPropertyChanged with these property names to signal that indexed values changed even
        /// though the object reference did not.
        /// </summary>
        public PlaybackPhaseAccessor PlaybackPhase { get; set; }
        public InputEfxSendAccessor InputEfxSend { get; set; }
        public PlaybackEfxSendAccessor PlaybackEfxSend { get; set; }
        public InputPanAccessor InputPan { get; set; }
        public PlaybackPanAccessor PlaybackPan { get; set; }
        public InputMuteAccessor InputMute { get; set; }
        public PlaybackMuteAccessor PlaybackMute { get; set; }
        public InputSoloAccessor InputSolo { get; set; }
        public PlaybackSoloAccessor PlaybackSolo { get; set; }
        public InputMixLevelAccessor InputMixLevel { get; set; }
        public PlaybackMixLevelAccessor PlaybackMixLevel { get; set; }

        public MixerViewModel() 
        {
            PlaybackPhase = new PlaybackPhaseAccessor();
            InputEfxSend = new InputEfxSendAccessor();
            PlaybackEfxSend = new PlaybackEfxSendAccessor();
            InputPan = new InputPanAccessor();
            PlaybackPan = new PlaybackPanAccessor();
            InputMute = new InputMuteAccessor();
            PlaybackMute = new PlaybackMuteAccessor();
            InputSolo = new InputSoloAccessor();
            PlaybackSolo = new PlaybackSoloAccessor();
            InputMixLevel = new InputMixLevelAccessor();
            PlaybackMixLevel = new PlaybackMixLevelAccessor();
        }
        /// <summary>
        /// Signals every accessor as changed without sending any MIDI, so listeners reread values
        /// that MixerParameter may have gained outside these commands.
        /// </summary>
        public void UpdateAllProperties()
        {
            OnPropertyChanged("PlaybackPhase");
            OnPropertyChanged("InputEfxSend");
            OnPropertyChanged("PlaybackEfxSend");
            OnPropertyChanged("InputPan");
            OnPropertyChanged("PlaybackPan");
            OnPropertyChanged("InputMute");
            OnPropertyChanged("PlaybackMute");
            OnPropertyChanged("InputSolo");
            OnPropertyChanged("PlaybackSolo");
            OnPropertyChanged("InputMixLevel");
            OnPropertyChanged("PlaybackMixLevel");
        }

        /// <summary>
        /// Each command is created on the first read of its property and then reused; CanExecute
        /// always returns true.
        /// </summary>
        private ICommand playbackPhaseCommand;
        public ICommand PlaybackPhaseCommand
        {
            get
            {
                if (playbackPhaseCommand == null)
                {
                    playbackPhaseCommand = new RelayCommand(param =>
                    {
                        // This command and EfxSendCommand ignore a parameter that is not an
                        // IMixerControl. The later commands cast directly and throw
                        // InvalidCastException instead.
                        IMixerControl c = param as IMixerControl;
                        if (c != null)
                        {
                            // Data is unboxed as bool; a control passing any other type throws
                            // here.
                            bool b = (bool)c.Data;
                            this.PlaybackPhase[c.Channel] = b;

                            // Section is fixed to PLAYBACK_MAIN rather than c.Section. The same
                            // stored phase is sent to the channel and to channel + 1, so both
                            // halves of the pair match.
                            MIDIManager.SendParameterChange(
                                MIDI.Section.PLAYBACK_MAIN,
                                c.Channel,
                                c.Parameter,
                                MixerParameter.GetPlaybackPhase(c.Channel));
                            MIDIManager.SendParameterChange(
                                MIDI.Section.PLAYBACK_MAIN,
                                (byte)(c.Channel + 1),
                                c.Parameter,
                                MixerParameter.GetPlaybackPhase(c.Channel));


                            OnPropertyChanged("PlaybackPhase");
                            // ParameterChanged still reports c.Section, which can differ from the
                            // section sent over MIDI.
                            if (ParameterChanged != null) ParameterChanged(this, new ParameterChangeEventArgs(c.Section, c.Channel, c.Parameter));
                        }
                    },
                        param => { return true; }
                    );
                }
                return playbackPhaseCommand;
            }
        }

        private ICommand efxSendCommand;
        public ICommand EfxSendCommand
        {
            get
            {
                if (efxSendCommand == null)
                {
                    efxSendCommand = new RelayCommand(param =>
                    {
                        IMixerControl c = param as IMixerControl;
                        if (c != null)
                        {
                            // The value is unboxed as double and the setter converts it to Q8_6.
                            // The value sent is read back from storage, so MIDI gets the stored,
                            // converted value rather than the raw double.
                            double d = (double)c.Data;
                            // Section ordering picks the mixer: any section value at or above
                            // PLAYBACK_MAIN is treated as playback.
                            if (c.Section >= MIDI.Section.PLAYBACK_MAIN)
                            {
                                this.PlaybackEfxSend[c.Channel] = d;

                                MIDIManager.SendParameterChange(
                                    MIDI.Section.PLAYBACK_MAIN,
                                    c.Channel,
                                    c.Parameter,
                                    MixerParameter.GetPlaybackEfxSend(c.Channel));
                                // Channel + 1 receives the value read from c.Channel, because the
                                // playback setter stores only the first channel of the pair.
                                MIDIManager.SendParameterChange(
                                    MIDI.Section.PLAYBACK_MAIN,
                                    (byte)(c.Channel + 1),
                                    c.Parameter,
                                    MixerParameter.GetPlaybackEfxSend(c.Channel));

                                OnPropertyChanged("PlaybackEfxSend");
                            }
                            else
                            {
                                this.InputEfxSend[c.Channel] = d;
                                // Input messages use INPUT_MAIN and pass a trailing flag that is
                                // true only for Constants.ChannelSPDIF. The setter has already
                                // stored the SPDIF pair locally.
                                MIDIManager.SendParameterChange(
                                    MIDI.Section.INPUT_MAIN,
                                    c.Channel,
                                    c.Parameter,
                                    MixerParameter.GetInputEfxSend(c.Channel),
                                    c.Channel == Constants.ChannelSPDIF);
                                OnPropertyChanged("InputEfxSend");
                            }

                            if (ParameterChanged != null) ParameterChanged(this, new ParameterChangeEventArgs(c.Section, c.Channel, c.Parameter));
                        }
                    },
                        param => { return true; }
                    );
                }
                return efxSendCommand;
            }
        }

        private ICommand panCommand;
        public ICommand PanCommand
        {
            get
            {
                if (panCommand == null)
                {
                    panCommand = new RelayCommand(
                        param =>
                        {
                            IMixerControl c = (IMixerControl)param;
                            double d = (double)c.Data;
                            if (c.Section >= MIDI.Section.PLAYBACK_MAIN)
                            {
                                this.PlaybackPan[c.Channel] = d;
                                // Unlike the effect send command, pan sends with c.Section as
                                // given.
                                MIDIManager.SendParameterChange(
                                    c.Section,
                                    c.Channel,
                                    c.Parameter,
                                    MixerParameter.GetPlaybackPan(c.Channel));

                                // The stored pan is read back after the ushort cast, so a
                                // fractional value like 30.6 reaches both channels as 30.
                                MIDIManager.SendParameterChange(
                                    c.Section,
                                    (byte)(c.Channel + 1),
                                    c.Parameter,
                                    MixerParameter.GetPlaybackPan(c.Channel));

                                OnPropertyChanged("PlaybackPan");
                            }
                            else
                            {
                                this.InputPan[c.Channel] = d;
                                MIDIManager.SendParameterChange(
                                    c.Section,
                                    c.Channel,
                                    c.Parameter,
                                    MixerParameter.GetInputPan(c.Channel),
                                    c.Channel == Constants.ChannelSPDIF);
                                OnPropertyChanged("InputPan");
                            }

                            if (ParameterChanged != null) ParameterChanged(this, new ParameterChangeEventArgs(c.Section, c.Channel, c.Parameter));
                        },

                        param => { return true; }
                        );
                }

                return panCommand;
            }
        }

        /// <summary>
        /// True when any solo is set on either mixer. While it is, the mute accessors show
        /// solo-derived state instead of the stored mute.
        /// </summary>
        private bool SoloIsOperating()
        {
            return  MixerParameter.GetMixerInputSoloFlags() > 0 ||
                    MixerParameter.GetMixerPlaybackSoloFlags() > 0;
        }

        private ICommand muteCommand;
        public ICommand MuteCommand
        {
            get
            {
                if (muteCommand == null)
                {
                    // Mute works in two modes. Without any solo, the requested mute b is stored
                    // and sent. With a solo active, the mute shown is derived from solo, so a mute
                    // click becomes a solo change on this channel. The mute value sent is chosen
                    // separately.
                    muteCommand = 
                        new RelayCommand(
                            param =>
                            {
                                IMixerControl c = (IMixerControl)param;
                                bool b = (bool)c.Data;

                                if (c.Section >= MIDI.Section.PLAYBACK_MAIN)
                                {
                                    if (SoloIsOperating())
                                    {

                                        // First case: only playback solos are set and
                                        // SoloEnabledOnlyOneOnPlaybackMixer returns true for this
                                        // channel. The stored mute is forced on and 1 is sent,
                                        // whatever b is.
                                        if (MixerParameter.GetMixerInputSoloFlags() == 0 &&
                                            MixerParameter.SoloEnabledOnlyOneOnPlaybackMixer(c.Channel, true))
                                        {
                                            this.PlaybackMute[c.Channel] = true;
                                            MIDIManager.SendParameterChange(
                                                c.Section,
                                                c.Channel,
                                                c.Parameter,
                                                1,
                                                true);
                                        }
                                        else if (b)
                                        {
                                            // Muting while solos remain resends the stored mute
                                            // unchanged.
                                            MIDIManager.SendParameterChange(
                                                c.Section,
                                                c.Channel,
                                                c.Parameter,
                                                MixerParameter.GetMixerPlaybackMute(c.Channel),
                                                true);
                                        }
                                        else
                                        {
                                            // Unmuting sends 0 without touching the stored mute,
                                            // so MIDI carries unmuted while the stored mute is
                                            // kept; ClearSolos later resends it.
                                            MIDIManager.SendParameterChange(
                                                c.Section,
                                                c.Channel,
                                                c.Parameter,
                                                0,
                                                true);
                                        }

                                        // Solo becomes the opposite of the requested mute. Its
                                        // stored value is read back and sent, as in ClearSolos.
                                        this.PlaybackSolo[c.Channel] = !b;
                                        // Example: with channel 2 soloed, unmuting channel 6 (b
                                        // false) sets channel 6's solo, so it reads unmuted
                                        // through PlaybackMuteAccessor; muting it clears that solo
                                        // again.
                                        MIDIManager.SendParameterChange(
                                            c.Section,
                                            c.Channel,
                                            (byte)PrmPlayback.SOLO,
                                            MixerParameter.GetMixerPlaybackSolo(c.Channel),
                                            true);
                                    }
                                    else
                                    {
                                        // With no solo active, the stored mute and the value sent
                                        // are both b. Only c.Channel is written and sent, with the
                                        // trailing flag true.
                                        this.PlaybackMute[c.Channel] = b;
                                        MIDIManager.SendParameterChange(
                                            c.Section,
                                            c.Channel,
                                            c.Parameter,
                                            DataConverter.ConvertBoolToUshort(b),
                                            true);
                                    }
                                }
                                else
                                {
                                    if (SoloIsOperating())
                                    {
                                        // Input mirror of the playback case: no playback solo is
                                        // set and SoloEnabledOnlyOneOnInputMixer returns true for
                                        // this channel, with its second argument true only for
                                        // SPDIF.
                                        if (MixerParameter.GetMixerPlaybackSoloFlags() == 0 &&
                                            MixerParameter.SoloEnabledOnlyOneOnInputMixer(c.Channel, c.Channel == Constants.ChannelSPDIF))
                                        {
                                            this.InputMute[c.Channel] = true;
                                            MIDIManager.SendParameterChange(
                                                c.Section,
                                                c.Channel,
                                                c.Parameter,
                                                1,
                                                c.Channel == Constants.ChannelSPDIF);
                                        }
                                        else if (b)
                                        {
                                            // As on playback, muting here resends the stored input
                                            // mute, and unmuting sends 0 without changing storage.
                                            MIDIManager.SendParameterChange(
                                                c.Section,
                                                c.Channel,
                                                c.Parameter,
                                                MixerParameter.GetMixerInputMute(c.Channel),
                                                c.Channel == Constants.ChannelSPDIF);
                                        }
                                        else
                                        {
                                            MIDIManager.SendParameterChange(
                                                c.Section,
                                                c.Channel,
                                                c.Parameter,
                                                0,
                                                c.Channel == Constants.ChannelSPDIF);

                                        }
                                        // Unlike the playback branch, the solo value sent is
                                        // computed from !b rather than read back from storage. The
                                        // InputSolo setter also writes the SPDIF pair.
                                        this.InputSolo[c.Channel] = !b;

                                        MIDIManager.SendParameterChange(
                                            c.Section,
                                            c.Channel,
                                            (byte)PrmInput.SOLO,
                                            DataConverter.ConvertBoolToUshort(!b),
                                                c.Channel == Constants.ChannelSPDIF);
                                    }
                                    else
                                    {
                                        // With no solo active, b is stored and sent. The InputMute
                                        // setter also writes channel + 1 for SPDIF.
                                        this.InputMute[c.Channel] = b;
                                        MIDIManager.SendParameterChange(
                                            c.Section,
                                            c.Channel,
                                            c.Parameter,
                                            DataConverter.ConvertBoolToUshort(b),
                                            c.Channel == Constants.ChannelSPDIF);
                                    }
                                }
                                
                                // SoloがONの状態でチャネルのMuteがONになった場合は、Soloが勝手にPassになる可能性があるため。
                                OnPropertyChanged("InputMute");
                                OnPropertyChanged("InputSolo");
                                OnPropertyChanged("PlaybackMute");
                                OnPropertyChanged("PlaybackSolo");

                                // Listeners get one event with the control's Section, even when
                                // the click also changed solo state.
                                if (ParameterChanged != null) ParameterChanged(this, new ParameterChangeEventArgs(c.Section, c.Channel, c.Parameter));
                            },
                            param => { return true; }
                        );
                }

                return muteCommand;
            }
        }

        private ICommand soloCommand;
        public ICommand SoloCommand
        {
            get
            {
                if (soloCommand == null)
                {
                    soloCommand =
                        new RelayCommand(
                            param =>
                            {
                                // The cast and unboxing require an IMixerControl whose Data is a
                                // bool.
                                IMixerControl c = (IMixerControl)param;
                                bool b = (bool)c.Data;
                                if (c.Section >= MIDI.Section.PLAYBACK_MAIN)
                                {
                                    this.PlaybackSolo[c.Channel] = b;
                                    OnPropertyChanged("PlaybackSolo");

                                    // ust holds the stored playback solo; the same value is sent
                                    // to the channel and to channel + 1.
                                    ushort ust = MixerParameter.GetMixerPlaybackSolo(c.Channel);

                                    MIDIManager.SendParameterChange(
                                        c.Section,
                                        c.Channel,
                                        c.Parameter,
                                        ust);

                                    MIDIManager.SendParameterChange(
                                        c.Section,
                                        (byte)(c.Channel + 1),
                                        c.Parameter,
                                        ust);

                                    // The mute override is sent only when the stored mute is
                                    // set.
                                    if (MixerParameter.GetMixerPlaybackMute(c.Channel) > 0)
                                    {
                                        // A muted channel that becomes soloed is sent mute 0 on
                                        // both halves of the pair, and one that loses solo gets
                                        // mute 1 back. The stored mute is not changed either way.
                                        if (ust != 0)
                                        {
                                            MIDIManager.SendParameterChange(
                                                c.Section,
                                                c.Channel,
                                                (byte)PrmPlayback.MUTE,
                                                0);

                                            MIDIManager.SendParameterChange(
                                                c.Section,
                                                (byte)(c.Channel + 1),
                                                (byte)PrmPlayback.MUTE,
                                                0);
                                        }
                                        else
                                        {
                                            MIDIManager.SendParameterChange(
                                                c.Section,
                                                c.Channel,
                                                (byte)PrmPlayback.MUTE,
                                                1);

                                            MIDIManager.SendParameterChange(
                                                c.Section,
                                                (byte)(c.Channel + 1),
                                                (byte)PrmPlayback.MUTE,
                                                1);
                                        }
                                    }
                                }
                                else
                                {
                                    this.InputSolo[c.Channel] = b;
                                    OnPropertyChanged("InputSolo");

                                    // Input solo is sent without the SPDIF flag; the InputSolo
                                    // setter has already stored the SPDIF pair.
                                    ushort ust = MixerParameter.GetMixerInputSolo(c.Channel);

                                    MIDIManager.SendParameterChange(
                                        c.Section,
                                        c.Channel,
                                        c.Parameter,
                                        ust);

                                    // Same mute override as playback, sent once with the SPDIF
                                    // flag. For example, a stored-muted input channel 4 that is
                                    // being soloed is sent mute 0.
                                    if (MixerParameter.GetMixerInputMute(c.Channel) > 0)
                                    {
                                        if (ust != 0)
                                        {
                                            MIDIManager.SendParameterChange(
                                                c.Section,
                                                c.Channel,
                                                (byte)PrmInput.MUTE,
                                                0,
                                                c.Channel == Constants.ChannelSPDIF);
                                        }
                                        else
                                        {
                                            MIDIManager.SendParameterChange(
                                                c.Section,
                                                c.Channel,
                                                (byte)PrmInput.MUTE,
                                                1,
                                                c.Channel == Constants.ChannelSPDIF);
                                        }
                                    }
                                }

                                // Both mute accessors are signalled because their getters depend
                                // on solo flags across both mixers. A playback solo change alone
                                // can make every input read as muted when no input solo is set.
                                OnPropertyChanged("InputMute");
                                OnPropertyChanged("PlaybackMute");

                                if (ParameterChanged != null) ParameterChanged(this, new ParameterChangeEventArgs(c.Section, c.Channel, c.Parameter));
                            },
                            param => { return true; }
                        );
                }

                return soloCommand;
            }
        }

        private ICommand mixLevelCommand;
        public ICommand MixLevelCommand
        {
            get
            {
                if (mixLevelCommand == null)
                {
                    mixLevelCommand =
                        new RelayCommand(
                            param =>
                            {
                                IMixerControl c = (IMixerControl)param;
                                // Data is unboxed as double and converted by the accessor to Q8_6;
                                // the value read back is what gets sent.
                                double d = (double)c.Data;

                                if (c.Section >= MIDI.Section.PLAYBACK_MAIN)
                                {
                                    // Storage is updated before notifying, so readers see the new
                                    // level.
                                    this.PlaybackMixLevel[c.Channel] = d;
                                    OnPropertyChanged("PlaybackMixLevel");

                                    MIDIManager.SendParameterChange(
                                        c.Section,
                                        c.Channel,
                                        c.Parameter,
                                        MixerParameter.GetPlaybackMixLevel(c.Channel));

                                    // Channel + 1 gets the level read from c.Channel, since the
                                    // playback setter stored only c.Channel.
                                    MIDIManager.SendParameterChange(
                                        c.Section,
                                        (byte)(c.Channel + 1),
                                        c.Parameter,
                                        MixerParameter.GetPlaybackMixLevel(c.Channel));
                                }
                                else
                                {
                                    this.InputMixLevel[c.Channel] = d;
                                    OnPropertyChanged("InputMixLevel");

                                    MIDIManager.SendParameterChange(
                                        c.Section,
                                        c.Channel,
                                        c.Parameter,
                                        MixerParameter.GetInputMixLevel(c.Channel),
                                        c.Channel == Constants.ChannelSPDIF);
                                    
                                }

                                if (ParameterChanged != null) ParameterChanged(this, new ParameterChangeEventArgs(c.Section, c.Channel, c.Parameter));
                            },
                            param => { return true; }
                        );
                }

                return mixLevelCommand;
            }
        }

        /// <summary>
        /// Clears every solo on both mixers and sends the changes. Returns true when no solo was
        /// set, so nothing changed.
        /// </summary>
        public bool ClearSolos()
        {
            // isIgnored stays true unless a soloed channel is found.
            bool isIgnored = true;

            // Sections are taken from MixerParameter here, as there is no control to supply one.
            MIDI.Section inpSec = MixerParameter.GetInputMixerSection();

            // Input channels 0 to 17 are visited one by one. Playback below steps by two over
            // channels 0 to 18 and also sends to each odd partner.
            for (int i = 0; i < 18; i++)
            {
                if (MixerParameter.GetMixerInputSolo(i) > 0)
                {
                    // SoloCommand sends mute 0 for a stored-muted channel while it is soloed, so
                    // the stored mute is resent here to restore it.
                    if (MixerParameter.GetMixerInputMute(i) > 0)
                        MIDIManager.SendParameterChange(inpSec, (byte)i, (byte)PrmInput.MUTE, MixerParameter.GetMixerInputMute(i), i == Constants.ChannelSPDIF);
                    MixerParameter.SetMixerInputSolo(i, 0);
                    // The solo value sent is read back after clearing, so 0 goes out; this send
                    // carries no SPDIF flag.
                    MIDIManager.SendParameterChange(inpSec, (byte)i, (byte)PrmInput.SOLO, MixerParameter.GetMixerInputSolo(i));
                    isIgnored = false;
                }
            }

            MIDI.Section playbackSec = MixerParameter.GetPlaybackMixerSection();

            for (int i = 0; i < 20; i += 2)
            {
                if (MixerParameter.GetMixerPlaybackSolo(i) > 0)
                {
                    // Same restore as for inputs, sent to both channels of the pair using the even
                    // channel's stored mute.
                    if (MixerParameter.GetMixerPlaybackMute(i) > 0)
                    {
                        MIDIManager.SendParameterChange(playbackSec, (byte)i, (byte)PrmPlayback.MUTE, MixerParameter.GetMixerPlaybackMute(i));
                        MIDIManager.SendParameterChange(playbackSec, (byte)(i + 1), (byte)PrmPlayback.MUTE, MixerParameter.GetMixerPlaybackMute(i));
                    }
                    MixerParameter.SetMixerPlaybackSolo(i, 0);
                    MIDIManager.SendParameterChange(playbackSec, (byte)i, (byte)1, MixerParameter.GetMixerPlaybackSolo(i));
                    MIDIManager.SendParameterChange(playbackSec, (byte)(i+1), (byte)1, MixerParameter.GetMixerPlaybackSolo(i));
                    isIgnored = false;
                }
            }

            // All four are signalled because clearing solos changes what both mute accessors
            // return.
            OnPropertyChanged("InputMute");
            OnPropertyChanged("InputSolo");
            OnPropertyChanged("PlaybackMute");
            OnPropertyChanged("PlaybackSolo");

            // Example: with no solo anywhere, neither loop changes anything and true is returned.
            return isIgnored;
        }

        /// <summary>
        /// ミュートをクリアする
        /// </summary>
        public bool ClearMutes()
        {
            // While any solo is active, nothing is cleared and true is returned, the same result
            // as when there was nothing to clear.
            if (SoloIsOperating()) return true;

            bool isIgnored = true;
            MIDI.Section inpSec = MixerParameter.GetInputMixerSection();

            for (int i = 0; i < 18; i++)
            {
                // Input channel 9 is always skipped, so its mute survives. Every other input from
                // 0 to 17 with a stored mute is cleared in storage and sent, with SPDIF carrying
                // its flag.
                if (i != 9 && MixerParameter.GetMixerInputMute(i) > 0)
                {
                    MixerParameter.SetMixerInputMute(i, 0);
                    MIDIManager.SendParameterChange(inpSec, (byte)i, (byte)PrmInput.MUTE, MixerParameter.GetMixerInputMute(i), i == Constants.ChannelSPDIF);
                    isIgnored = false;
                }
            }

            MIDI.Section playbackSec = MixerParameter.GetPlaybackMixerSection();

            // Playback mutes are cleared on even channels, and 0 is sent to both channels of each
            // pair.
            for (int i = 0; i < 20; i += 2)
            {
                if (MixerParameter.GetMixerPlaybackMute(i) > 0)
                {
                    MixerParameter.SetMixerPlaybackMute(i, 0);
                    MIDIManager.SendParameterChange(playbackSec, (byte)i, (byte)PrmPlayback.MUTE, MixerParameter.GetMixerPlaybackMute(i));
                    MIDIManager.SendParameterChange(playbackSec, (byte)(i + 1), (byte)PrmPlayback.MUTE, MixerParameter.GetMixerPlaybackMute(i));
                    isIgnored = false;
                }
            }

            OnPropertyChanged("InputMute");
            OnPropertyChanged("InputSolo");
            OnPropertyChanged("PlaybackMute");
            OnPropertyChanged("PlaybackSolo");

            // False means at least one mute was cleared.
            return isIgnored;
        }
    }
}
