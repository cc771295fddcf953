/*
 * Holds the mixer's whole parameter set in one shared instance, keeps it in step with the device
 * and moves it to and from files and memory slots. Edit-buffer units from the device enter through
 * ParseEditBuffer, which sorts them by section and calls the static setters. Those setters write
 * into the sub-objects of the shared instance. Save and Load wrap a copy of that instance in a
 * ParameterFileD268, and SaveMemory and LoadMemory copy it into and out of slots of
 * MemoryFile.Instance. The sample rate arrives in two halves and is built up in per-instance state
 * until both halves have been seen.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using Camel;
using Camel.Serializer;
using CyvaVik;

namespace Camel.DataManagement.D268
{
    /// <summary>
    /// Serves both as the XML-serialized parameter record and, through its static members, as the
    /// shared live state. Only the members without XmlIgnore go to files; sample rate, clock
    /// source, lock state, upsampling and power management come only from the device.
    /// </summary>
    [XmlRoot(Namespace = "")]
    public class MixerParameter
    {

        #region staic

        /// <summary>
        /// Creates the shared instance on first access and returns that same object on every later
        /// access. Every static accessor below reads or writes it.
        /// </summary>
        public static MixerParameter Instance
        {
            get
            {
                if (instance == null) { instance = new MixerParameter(); }
                return instance;
            }
        }

        /// <summary>
        /// Reads a MemoryFile from path when the file exists, and uses a new empty MemoryFile when
        /// the file is missing or reading yields null. numOfMemory does not affect the result.
        /// </summary>
        private static MemoryFile CreateMemoryFile(string path, int numOfMemory)
        {            
            MemoryFile file;

            if (File.Exists(path))
            {
                file = (MemoryFile)ClassSerializer.ReadObject(path, typeof(MemoryFile));
                if (file == null) { file = new MemoryFile(); }
            }
            else{ file = new MemoryFile(); }

            return file;
        }

        /// <summary>
        /// Refuses before doing any file work when the device cannot communicate. It saves straight
        /// to the last saved or loaded path if that file still exists; otherwise it falls back to
        /// the dialog in SaveAs.
        /// </summary>
        public static FileStatus Save()
        {
            if (CyvaVik.MIDIManager.SharedMIDIManager.CanCommunication == false) { return FileStatus.ConnectionError; }

            if (loadedFilePath != null && File.Exists(loadedFilePath) == true) { return Save(loadedFilePath); }
            else { return SaveAs(); }
        }

        /// <summary>
        /// Wraps a copy of Instance, not Instance itself, in the file object, so the data being
        /// saved is not tied to the live state. The status comes from ParameterFileD268.Save.
        /// </summary>
        public static FileStatus Save(string dstPath)
        {
            ParameterFileD268 file = new ParameterFileD268();
            file.D268 = new MixerParameter(Instance);

            return file.Save(dstPath);
        }

        /// <summary>
        /// Suggests the last used path as the file name, or a default name the first time.
        /// </summary>
        public static FileStatus SaveAs()
        {
            Microsoft.Win32.SaveFileDialog sfDialog = new Microsoft.Win32.SaveFileDialog();

            // Starts the dialog in a subfolder of the user's Documents folder.
            sfDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\UAC-8 MixEfx";

            sfDialog.DefaultExt = "uac8";
            if (loadedFilePath == null) { sfDialog.FileName = "MixSetting.uac8"; }
            else { sfDialog.FileName = loadedFilePath; }
            sfDialog.Filter = Camel.Resource.LocalizeString.FileFilter;

            // ShowDialog returns a nullable bool, so only an explicit cancel (false) leads to
            // Unknown here.
            if (sfDialog.ShowDialog() == false) { return FileStatus.Unknown; }

            // Communication is checked after the dialog closes. The chosen path is remembered only
            // when the save actually goes ahead.
            if (CyvaVik.MIDIManager.SharedMIDIManager.CanCommunication == true)
            {
                loadedFilePath = sfDialog.FileName;
                return Save(sfDialog.FileName);

            }
            else { return FileStatus.ConnectionError; }
        }

        /// <summary>
        /// Returns InvalidFile without touching Instance when the file cannot be read or fails
        /// validation.
        /// </summary>
        public static FileStatus LoadFrom(string srcPath)
        {
            ParameterFileD268 file = ParameterFileD268.Load(srcPath);
            if( file == null || ParameterFileD268.IsValidFile(file) == false) { return FileStatus.InvalidFile; }

            // Instance already holds the loaded values before the upsampling check below runs. An
            // ExfOnfError result therefore reports a conflict in state that has already been
            // applied; it does not undo the load.
            MixerParameter.Instance.CopyFrom( ParameterFileD268.Load( srcPath ).D268 );

            // The conflict exists only when upsampling is possible and the loaded send effect is
            // on. For example, at 44100 Hz with upsampling enabled and a loaded OnOff of 1, this
            // returns ExfOnfError.
            if(CanUpsampling() == true && file.D268.SendEffect.Units[0].OnOff != 0){ return FileStatus.ExfOnfError; }

            return FileStatus.Complete;
        }

        public static FileStatus Load()
        {
            Microsoft.Win32.OpenFileDialog ofDialog = new Microsoft.Win32.OpenFileDialog();

            // The start folder is set only while no file has been used yet. After that, the dialog
            // picks its own start folder.
            if (loadedFilePath == null)
            {
                ofDialog.InitialDirectory =
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                    "\\UAC-8 MixEfx\\";

            }
            ofDialog.Filter =
                Camel.Resource.LocalizeString.FileFilter;

            if (ofDialog.ShowDialog() == false) { return FileStatus.Unknown; }

            if (CyvaVik.MIDIManager.SharedMIDIManager.CanCommunication == true)
            {
                // The path is recorded before LoadFrom runs, so it becomes the target of a later
                // Save whatever LoadFrom returns.
                loadedFilePath = ofDialog.FileName;
                return LoadFrom(ofDialog.FileName);
            }
            else { return FileStatus.ConnectionError; }
        }

        /// <summary>
        /// Overwrites slot numOfMemory with the live parameters and then writes the whole
        /// MemoryFile. numOfMemory must be a valid slot index.
        /// </summary>
        public static FileStatus SaveMemory(int numOfMemory)
        {
            MemoryFile.Instance.D268.Memory[numOfMemory].CopyFrom(MixerParameter.Instance);
            return MemoryFile.Instance.Save();
        }
        /// <summary>
        /// Loads slot numOfMemory into the live state. action settles how a clash between an active
        /// send effect and upsampling is handled.
        /// </summary>
        public static FileStatus LoadMemory(int numOfMemory, LoadActiion action)
        {
            // Works on a copy, so DisableEfx changes what is loaded without changing the stored
            // slot.
            MixerParameter Param = new MixerParameter(MemoryFile.Instance.D268.Memory[numOfMemory]);

            if (action == LoadActiion.DisableEfx)
            {
                Param.SendEffect.Units[0].OnOff = 0;
            }
            else if (action == LoadActiion.None)
            {
                // With no action chosen, a clash returns ExfOnfError before Instance is changed.
                // Other action values skip this check.
                if (CanUpsampling() == true && MemoryFile.Instance.D268.Memory[numOfMemory].SendEffect.Units[0].OnOff != 0) { return FileStatus.ExfOnfError; }
            }

            // CopyFrom does not touch UpsamplingEnabled, so clearing it must happen afterwards as
            // a separate step.
            MixerParameter.Instance.CopyFrom(Param);

            if (action == LoadActiion.DisableUpsampling)
            {
                MixerParameter.Instance.UpsamplingEnabled = 0;
            }

            return FileStatus.Complete;
        }

        /// <summary>
        /// The per-channel preamp accessors index InputPreAmp.Units directly, so ch must be a valid
        /// channel index.
        /// </summary>
        public static ushort GetInputGain(int ch) { return Instance.InputPreAmp.Units[ch].Gain; }
        public static void SetInputGain(int ch, ushort gain) { Instance.InputPreAmp.Units[ch].Gain = gain; }
        public static ushort GetHiZ(int ch) { return Instance.InputPreAmp.Units[ch].HiZ; }
        public static void SetHiZ(int ch, ushort hiZ) { Instance.InputPreAmp.Units[ch].HiZ = hiZ; }
        public static ushort GetLocut(int ch) { return Instance.InputPreAmp.Units[ch].Locut; }
        public static void SetLocut(int ch, ushort locut) { Instance.InputPreAmp.Units[ch].Locut = locut; }
        public static ushort GetInputPhase(int ch) { return Instance.InputPreAmp.Units[ch].Phase; }
        public static void SetInputPhase(int ch, ushort phase) { Instance.InputPreAmp.Units[ch].Phase = phase; }
        public static ushort GetAutoGain(int ch) { return Instance.InputPreAmp.Units[ch].AutoGain; }
        public static void SetAutoGain(int ch, ushort autoGain) { Instance.InputPreAmp.Units[ch].AutoGain = autoGain; }
        /// <summary>
        /// Matches the eight channels that AutoGainOperating scans.
        /// </summary>
        public static int GetNumberOfAutoGains() { return 8; }

        /// <summary>
        /// Returns true as soon as any of channels 0 to 7 has a nonzero AutoGain.
        /// </summary>
        public static bool AutoGainOperating()
        {
            for (int ch = 0; ch < 8; ch++)
            {
                if (Instance.InputPreAmp.Units[ch].AutoGain != 0) { return true; }
            }
            return false;
        }

        /// <summary>
        /// GainMargin is a single value shared by all channels, so ch does not select anything.
        /// </summary>
        public static ushort GetGainMargin(int ch) { return Instance.InputPreAmp.GainMargin; }
        public static void SetGainMargin(int ch, ushort gainMargin) { Instance.InputPreAmp.GainMargin = gainMargin; }
        public static ushort GetPhantom(int ch) { return Instance.InputPreAmp.Phantom[ch]; }
        public static void SetPhantom(int ch, ushort phantom) { Instance.InputPreAmp.Phantom[ch] = phantom; }
        /// <summary>
        /// Both playback phase getters read output 0, whatever section is passed.
        /// </summary>
        public static ushort GetPlaybackPhase(int ch) { return Instance.Mixer.Playback.Output[0].MixerUnits[ch].Phase; }
        public static ushort GetPlaybackPhase(Camel.MIDI.Section section, int ch) { return Instance.Mixer.Playback.Output[0].MixerUnits[ch].Phase; }
        /// <summary>
        /// Writes a stereo pair, ch and ch + 1. ch must therefore be at most the last unit index
        /// minus one. For example, ch 2 sets units 2 and 3.
        /// </summary>
        public static void SetPlaybackPhase(int ch, ushort phase)
        {
            Instance.Mixer.Playback.Output[0].MixerUnits[ch].Phase = phase;
            Instance.Mixer.Playback.Output[0].MixerUnits[ch + 1].Phase = phase;
        }
        /// <summary>
        /// "&amp; 15" keeps the low four bits of the section code as the output index. For example,
        /// a code of 0x23 would select output 3. Only unit ch is written, not a pair.
        /// </summary>
        public static void SetPlaybackPhase(Camel.MIDI.Section section, int ch, ushort phase)
        {
            Instance.Mixer.Playback.Output[(byte)section & 15].MixerUnits[ch].Phase = phase;
        }

        /// <summary>
        /// The EfxSend overloads without a section always use output 0, not the current mixer
        /// section.
        /// </summary>
        public static ushort GetInputEfxSend(int ch) { return Instance.Mixer.Input.Output[0].MixerUnits[ch].EfxSend; }
        public static ushort GetInputEfxSend(Camel.MIDI.Section section, int ch) { return Instance.Mixer.Input.Output[(byte)section & 15].MixerUnits[ch].EfxSend; }
        public static void SetInputEfxSend(int ch, ushort efxSend) { Instance.Mixer.Input.Output[0].MixerUnits[ch].EfxSend = efxSend; }
        public static void SetInputEfxSend(Camel.MIDI.Section section, int ch, ushort efxSend) { Instance.Mixer.Input.Output[(byte)section & 15].MixerUnits[ch].EfxSend = efxSend; }

        public static ushort GetPlaybackEfxSend(int ch) { return Instance.Mixer.Playback.Output[0].MixerUnits[ch].EfxSend; }
        public static ushort GetPlaybackEfxSend(Camel.MIDI.Section section, int ch) { return Instance.Mixer.Playback.Output[(byte)section & 15].MixerUnits[ch].EfxSend; }
        /// <summary>
        /// Like the phase setter, this writes the pair ch and ch + 1 on output 0.
        /// </summary>
        public static void SetPlaybackEfxSend(int ch, ushort efxSend)
        {
            Instance.Mixer.Playback.Output[0].MixerUnits[ch].EfxSend = efxSend;
            Instance.Mixer.Playback.Output[0].MixerUnits[ch + 1].EfxSend = efxSend;
        }
        public static void SetPlaybackEfxSend(Camel.MIDI.Section section, int ch, ushort efxSend)
        {
            Instance.Mixer.Playback.Output[(byte)section & 15].MixerUnits[ch].EfxSend = efxSend;
        }

        /// <summary>
        /// The pan, mute, solo and mix-level overloads without a section use the output chosen by
        /// Mixer.MixerSection.
        /// </summary>
        public static ushort GetInputPan(int ch) { return Instance.Mixer.Input.Output[Instance.Mixer.MixerSection].MixerUnits[ch].Pan; }
        public static ushort GetInputPan(Camel.MIDI.Section section, int ch) { return Instance.Mixer.Input.Output[(byte)section & 15].MixerUnits[ch].Pan; }
        public static void SetInputPan(int ch, ushort pan) { Instance.Mixer.Input.Output[Instance.Mixer.MixerSection].MixerUnits[ch].Pan = pan; }
        public static void SetInputPan(Camel.MIDI.Section section, int ch, ushort pan) { Instance.Mixer.Input.Output[(byte)section & 15].MixerUnits[ch].Pan = pan; }

        public static ushort GetPlaybackPan(int ch) { return Instance.Mixer.Playback.Output[Instance.Mixer.MixerSection].MixerUnits[ch].Pan; }
        public static ushort GetPlaybackPan(Camel.MIDI.Section section, int ch) { return Instance.Mixer.Playback.Output[(byte)section & 15].MixerUnits[ch].Pan; }
        /// <summary>
        /// Writes the pair ch and ch + 1 on the output of the current mixer section.
        /// </summary>
        public static void SetPlaybackPan(int ch, ushort pan)
        {
            Instance.Mixer.Playback.Output[Instance.Mixer.MixerSection].MixerUnits[ch].Pan = pan;
            Instance.Mixer.Playback.Output[Instance.Mixer.MixerSection].MixerUnits[ch + 1].Pan = pan;
        }
        public static void SetPlaybackPan(Camel.MIDI.Section section, int ch, ushort pan)
        {
            Instance.Mixer.Playback.Output[(byte)section & 15].MixerUnits[ch].Pan = pan;
        }

        public static ushort GetMixerInputMute(int ch) { return Instance.Mixer.Input.Output[Instance.Mixer.MixerSection].MixerUnits[ch].Mute; }
        public static ushort GetMixerInputMute(Camel.MIDI.Section section, int ch) { return Instance.Mixer.Input.Output[(byte)section & 15].MixerUnits[ch].Mute; }
        public static void SetMixerInputMute(int ch, ushort mute) { Instance.Mixer.Input.Output[Instance.Mixer.MixerSection].MixerUnits[ch].Mute = mute; }
        public static void SetMixerInputMute(Camel.MIDI.Section section, int ch, ushort mute) { Instance.Mixer.Input.Output[(byte)section & 15].MixerUnits[ch].Mute = mute; }

        public static ushort GetMixerPlaybackMute(int ch) { return Instance.Mixer.Playback.Output[Instance.Mixer.MixerSection].MixerUnits[ch].Mute; }
        public static ushort GetMixerPlaybackMute(Camel.MIDI.Section section, int ch) { return Instance.Mixer.Playback.Output[(byte)section & 15].MixerUnits[ch].Mute; }
        /// <summary>
        /// Writes the pair ch and ch + 1 on the current mixer section's output, the same as the pan
        /// and mix-level setters.
        /// </summary>
        public static void SetMixerPlaybackMute(int ch, ushort mute)
        {
            Instance.Mixer.Playback.Output[Instance.Mixer.MixerSection].MixerUnits[ch].Mute = mute;
            Instance.Mixer.Playback.Output[Instance.Mixer.MixerSection].MixerUnits[ch + 1].Mute = mute;
        }
        public static void SetMixerPlaybackMute(Camel.MIDI.Section section, int ch, ushort mute)
        {
            Instance.Mixer.Playback.Output[(byte)section & 15].MixerUnits[ch].Mute = mute;
        }

        /// <summary>
        /// Returns the solo flag set kept by the output of the current section.
        /// </summary>
        public static uint GetMixerInputSoloFlags() { return Instance.Mixer.Input.Output[GetMixerSection()].GetSoloFlags(); }
        public static uint GetMixerPlaybackSoloFlags() { return Instance.Mixer.Playback.Output[GetMixerSection()].GetSoloFlags(); }

        public static bool SoloEnabledOnInputMixer(int ch, bool IsStereo)
        {

            return Instance.Mixer.Input.Output[GetMixerSection()].SoloEnabled(ch, IsStereo);
        }

        public static bool SoloEnabledOnPlaybackMixer(int ch, bool IsStereo)
        {

            return Instance.Mixer.Playback.Output[GetMixerSection()].SoloEnabled(ch, IsStereo);
        }

        /// <summary>
        /// Asks the current section's output whether only this channel (or pair, when IsStereo) is
        /// soloed.
        /// </summary>
        public static bool SoloEnabledOnlyOneOnInputMixer(int ch, bool IsStereo)
        {
            return Instance.Mixer.Input.Output[GetMixerSection()].SoloEnabledOnlyOne(ch, IsStereo);
        }

        public static bool SoloEnabledOnlyOneOnPlaybackMixer(int ch, bool IsStereo)
        {
            return Instance.Mixer.Playback.Output[GetMixerSection()].SoloEnabledOnlyOne(ch, IsStereo);
        }

        public static ushort GetMixerInputSolo(int ch) { return Instance.Mixer.Input.Output[GetMixerSection()].MixerUnits[ch].Solo; }
        public static ushort GetMixerInputSolo(Camel.MIDI.Section section, int ch) { return Instance.Mixer.Input.Output[(byte)section & 15].MixerUnits[ch].Solo; }
        /// <summary>
        /// The unit's Solo value and the output's solo flag set are written together. GetSoloFlags
        /// and the SoloEnabled queries read the flags, so updating only one side would leave them
        /// out of step.
        /// </summary>
        public static void SetMixerInputSolo(int ch, ushort solo)
        {
            Instance.Mixer.Input.Output[GetMixerSection()].MixerUnits[ch].Solo = solo;
            Instance.Mixer.Input.Output[GetMixerSection()].SetSoloFlag(ch, solo);
        }
        public static void SetMixerInputSolo(Camel.MIDI.Section section, int ch, ushort solo)
        {
            Instance.Mixer.Input.Output[(byte)section & 15].MixerUnits[ch].Solo = solo;
            Instance.Mixer.Input.Output[(byte)section & 15].SetSoloFlag(ch, solo);
        }

        public static ushort GetMixerPlaybackSolo(int ch) { return Instance.Mixer.Playback.Output[Instance.Mixer.MixerSection].MixerUnits[ch].Solo; }
        public static ushort GetMixerPlaybackSolo(Camel.MIDI.Section section, int ch) { return Instance.Mixer.Playback.Output[(byte)section & 15].MixerUnits[ch].Solo; }
        /// <summary>
        /// Each of the two units gets both its Solo value and its flag, so the flag set stays in
        /// step with the units for the pair.
        /// </summary>
        public static void SetMixerPlaybackSolo(int ch, ushort solo)
        {
            Instance.Mixer.Playback.Output[GetMixerSection()].MixerUnits[ch].Solo = solo;
            Instance.Mixer.Playback.Output[GetMixerSection()].SetSoloFlag(ch, solo);
            Instance.Mixer.Playback.Output[GetMixerSection()].MixerUnits[ch + 1].Solo = solo;
            Instance.Mixer.Playback.Output[GetMixerSection()].SetSoloFlag(ch + 1, solo);
        }
        /// <summary>
        /// The section overload updates only unit ch and its flag, not a pair.
        /// </summary>
        public static void SetMixerPlaybackSolo(Camel.MIDI.Section section, int ch, ushort solo)
        {
            Instance.Mixer.Playback.Output[(byte)section & 15].MixerUnits[ch].Solo = solo;
            Instance.Mixer.Playback.Output[(byte)section & 15].SetSoloFlag(ch, solo);
        }

        public static ushort GetInputMixLevel(int ch) { return Instance.Mixer.Input.Output[Instance.Mixer.MixerSection].MixerUnits[ch].MixLevel; }
        public static ushort GetInputMixLevel(Camel.MIDI.Section section, int ch) { return Instance.Mixer.Input.Output[(byte)section & 15].MixerUnits[ch].MixLevel; }
        public static void SetInputMixLevel(int ch, ushort mixLevel) { Instance.Mixer.Input.Output[Instance.Mixer.MixerSection].MixerUnits[ch].MixLevel = mixLevel; }
        public static void SetInputMixLevel(Camel.MIDI.Section section, int ch, ushort mixLevel) { Instance.Mixer.Input.Output[(byte)section & 15].MixerUnits[ch].MixLevel = mixLevel; }

        public static ushort GetPlaybackMixLevel(int ch) { return Instance.Mixer.Playback.Output[Instance.Mixer.MixerSection].MixerUnits[ch].MixLevel; }
        public static ushort GetPlaybackMixLevel(Camel.MIDI.Section section, int ch) { return Instance.Mixer.Playback.Output[(byte)section & 15].MixerUnits[ch].MixLevel; }
        /// <summary>
        /// Writes the pair ch and ch + 1 on the current mixer section's output.
        /// </summary>
        public static void SetPlaybackMixLevel(int ch, ushort mixLevel)
        {
            Instance.Mixer.Playback.Output[Instance.Mixer.MixerSection].MixerUnits[ch].MixLevel = mixLevel;
            Instance.Mixer.Playback.Output[Instance.Mixer.MixerSection].MixerUnits[ch + 1].MixLevel = mixLevel;
        }
        public static void SetPlaybackMixLevel(Camel.MIDI.Section section, int ch, ushort mixLevel)
        {
            Instance.Mixer.Playback.Output[(byte)section & 15].MixerUnits[ch].MixLevel = mixLevel;
        }

        public static int GetMixerSection() { return Instance.Mixer.MixerSection; }
        public static void SetMixerSection(int mixerSection) { Instance.Mixer.MixerSection = mixerSection; }

        /// <summary>
        /// Turns the current section index back into a section code by adding it to INPUT_MAIN. For
        /// example, MixerSection 2 gives the code two above INPUT_MAIN.
        /// </summary>
        public static Camel.MIDI.Section GetInputMixerSection()
        {
            return (Camel.MIDI.Section)(byte)((byte)Camel.MIDI.Section.INPUT_MAIN + Instance.Mixer.MixerSection);
        }

        public static Camel.MIDI.Section GetPlaybackMixerSection()
        {
            return (Camel.MIDI.Section)(byte)((byte)Camel.MIDI.Section.PLAYBACK_MAIN + Instance.Mixer.MixerSection);
        }

        public static int GetPhone2AssignedNumber() { return Instance.Phone2Assign; }
        /// <summary>
        /// The cast keeps only the low 16 bits. For example, 65537 is stored as 1.
        /// </summary>
        public static void SetPhone2AssignedNumber(int assignedNumber) { Instance.Phone2Assign = (ushort)assignedNumber; }

        /// <summary>
        /// The send-effect accessors ignore ch and always use Units[0].
        /// </summary>
        public static ushort GetSendEffectEnable(int ch) { return Instance.SendEffect.Units[0].OnOff; }
        public static void SetSendEffectEnable(int ch, ushort onf) { Instance.SendEffect.Units[0].OnOff = onf; }

        public static ushort GetSendEffectType(int ch) { return Instance.SendEffect.Units[0].Type; }
        public static void SetSendEffectType(int ch, ushort type) { Instance.SendEffect.Units[0].Type = type; }

        /// <summary>
        /// LoopBack is a single master value, so ch does not select anything.
        /// </summary>
        public static ushort GetLoopBack(int ch) { return Instance.Master.LoopBack; }
        public static void SetLoopBack(int ch, ushort state) { Instance.Master.LoopBack = state; }

        /// <summary>
        /// EfxReturn, mute and level index Master.Units by ch.
        /// </summary>
        public static ushort GetEfxReturn(int ch) { return Instance.Master.Units[ch].EfxReturn; }
        public static void SetEfxReturn(int ch, ushort efxReturn) { Instance.Master.Units[ch].EfxReturn = efxReturn; }

        public static ushort GetMasterMute(int ch) { return Instance.Master.Units[ch].Mute; }
        public static void SetMasterMute(int ch, ushort mute) { Instance.Master.Units[ch].Mute = mute; }

        public static ushort GetMasterLevel(int ch) { return Instance.Master.Units[ch].Level; }
        public static void SetMasterLevel(int ch, ushort level) { Instance.Master.Units[ch].Level = level; }

        public static ushort GetUpsamplingEnabled()
        {
            return Instance.UpsamplingEnabled;
        }
        public static void SetUpsamplingEnabled(ushort state)
        {
            Instance.UpsamplingEnabled = state;
        }

        /// <summary>
        /// True when the rate is at most 48000 and the flag is nonzero. For example, 44100 with the
        /// flag set gives true, and 96000 gives false. Before any rate has been received,
        /// SampleRate is 0, so only the flag decides.
        /// </summary>
        public static bool CanUpsampling()
        {
            return ((GetSampleRate() <= 48000) && GetUpsamplingEnabled() != 0);
        }

        public static ushort GetClockSource()
        {
            return Instance.ClockSource;
        }
        public static void
        SetClockSource(ushort state)
        {
            Instance.ClockSource = state;
        }

        public static ushort GetIsClockSourceLocked()
        {
            return Instance.IsClockSourceLocked;
        }
        public static void
        SetIsClockSourceLocked(ushort state)
        {
            Instance.IsClockSourceLocked = state;
        }

        public static uint GetSampleRate()
        {
            return Instance.SampleRate;
        }


        /// <summary>
        /// Created lazily by Instance and never replaced, so references taken from it stay valid.
        /// </summary>
        private static MixerParameter instance = null;
        /// <summary>
        /// The target that Save reuses. It is set by SaveAs and Load, and it stays null until one
        /// of them succeeds past its dialog and connection check.
        /// </summary>
        private static string loadedFilePath = null;

        #endregion

        #region MixerParameter members

        [XmlElement]
        public InputPreAmpParamater InputPreAmp { get; set; }
        [XmlElement]
        public MixerSectionParameter Mixer { get; set; }
        [XmlElement]
        public SendEffectParameter SendEffect { get; set; }
        [XmlElement]
        public MasterParameter Master { get; set; }
        [XmlElement]
        public ushort Phone2Assign { get; set; }
        /// <summary>
        /// The members marked XmlIgnore are filled only from device messages, never from files.
        /// </summary>
        [XmlIgnore]
        public ushort UpsamplingEnabled { get; set; }
        [XmlIgnore]
        public ushort PowerManagementEnabled { get; set; }
        [XmlIgnore]
        public uint SampleRate { get; set; }
        [XmlIgnore]
        public ushort ClockSource { get; set; }
        [XmlIgnore]
        public ushort IsClockSourceLocked { get; set; }

        #endregion

        #region contructor/destructor

        /// <summary>
        /// Builds fresh sub-objects and zeroes the flags. SampleRate, ClockSource and
        /// IsClockSourceLocked keep their default of 0.
        /// </summary>
        public MixerParameter()
        {
            InputPreAmp = new InputPreAmpParamater();
            Mixer = new MixerSectionParameter();
            SendEffect = new SendEffectParameter();
            Master = new MasterParameter();
            Phone2Assign = 0;
            UpsamplingEnabled = 0;
            PowerManagementEnabled = 0;
        }
        /// <summary>
        /// Builds each sub-object from its counterpart in param and copies Phone2Assign. The
        /// members marked XmlIgnore keep their defaults instead of param's values.
        /// </summary>
        public MixerParameter(MixerParameter param)
        {
            InputPreAmp = new InputPreAmpParamater(param.InputPreAmp);
            Mixer = new MixerSectionParameter(param.Mixer);
            SendEffect = new SendEffectParameter(param.SendEffect);
            Master = new MasterParameter(param.Master);
            Phone2Assign = param.Phone2Assign;
        }

        #endregion

        #region operations

        /// <summary>
        /// Resets the serialized parts plus the upsampling and power-management flags. SampleRate,
        /// ClockSource and IsClockSourceLocked are left as they are.
        /// </summary>
        public void Reset()
        {
            InputPreAmp.Reset();
            Mixer.Reset();
            SendEffect.Reset();
            Master.Reset();
            Phone2Assign = 0;
            UpsamplingEnabled = 0;
            PowerManagementEnabled = 0;
        }

        /// <summary>
        /// Copies into the existing sub-objects, so references held to them stay valid. The
        /// device-only members are not changed.
        /// </summary>
        public void CopyFrom(MixerParameter param)
        {
            InputPreAmp.CopyFrom(param.InputPreAmp);
            Mixer.CopyFrom(param.Mixer);
            SendEffect.CopyFrom(param.SendEffect);
            Master.CopyFrom(param.Master);
            Phone2Assign = param.Phone2Assign;
        }

        /// <summary>
        /// Bit flags in sampleRateRcvState that record which half of the rate has arrived in the
        /// current cycle.
        /// </summary>
        private const int ReceiveSampleRateLowPart = 0x01;
        private const int ReceiveSampleRateHighPart = 0x02;
        private int sampleRateRcvState = 0;
        /// <summary>
        /// Collects the two halves until UpdateSampleRate commits them. The sum is made with OR, so
        /// it relies on being 0 at the start of each cycle.
        /// </summary>
        private uint workSampleRate = 0;

        /// <summary>
        /// A second low half before the cycle ends is refused with false and does not change the
        /// value being built. The low half is ORed in without a mask.
        /// </summary>
        public bool SetSampleRateLow(UInt16 low)
        {
            if ((sampleRateRcvState & ReceiveSampleRateLowPart) == ReceiveSampleRateLowPart) { return false; }

            workSampleRate |= low;
            sampleRateRcvState |= ReceiveSampleRateLowPart;

            return UpdateSampleRate();
        }

        /// <summary>
        /// The high half goes into bits 14 to 27. For example, high 2 and low 15232 give 32768 |
        /// 15232 = 48000.
        /// </summary>
        public bool SetSampleRateHigh(UInt16 high)
        {
            if ((sampleRateRcvState & ReceiveSampleRateHighPart) == ReceiveSampleRateHighPart) { return false; }

            workSampleRate |= ((uint)high << 14) & 0x0FFFC000;
            sampleRateRcvState |= ReceiveSampleRateHighPart;

            return UpdateSampleRate();
        }

        /// <summary>
        /// Commits only when both flag bits are set, that is when the state is 3; states 0, 1 and 2
        /// return false. After a commit, both the value and the flags are cleared for the next
        /// pair.
        /// </summary>
        protected bool UpdateSampleRate()
        {
            if (sampleRateRcvState < (ReceiveSampleRateLowPart | ReceiveSampleRateHighPart)) { return false; }

            SampleRate = workSampleRate;

            workSampleRate = 0;
            sampleRateRcvState = 0;

            return true;
        }

        /// <summary>
        /// Only channel-0 units count. The result is true only when this unit completes the pair
        /// and the new rate has been committed.
        /// </summary>
        public static bool ReceiveSampleRate(EditBufferUnit_t unit)
        {
            if (unit.channel != 0) { return false; }

            return ParseEditBufferExtraSetting(unit);
        }

        #endregion

        #region Receiver

        /// <summary>
        /// Goes through the units in order. Each is routed by its section code, and codes matching
        /// no branch are ignored.
        /// </summary>
        public static void ParseEditBuffer(EditBuffer_t editBuffer)
        {
            for (int i = 0; i < editBuffer.numberOfBuffer; ++i)
            {
                CyvaVik.EditBufferUnit_t unit = editBuffer.editBufferUnit[i];
                // Each mixer range covers ten consecutive section codes, from MAIN through ADAT78.
                // The setters recover the output index with "& 15".
                if ((unit.section >= (int)Camel.MIDI.Section.PLAYBACK_MAIN) && (unit.section <= (int)Camel.MIDI.Section.PLAYBACK_ADAT78))
                {
                    ParseEditBufferPlaybackMixer(unit);
                }
                else if ((unit.section >= (int)Camel.MIDI.Section.INPUT_MAIN) && (unit.section <= (int)Camel.MIDI.Section.INPUT_ADAT78))
                {
                    ParseEditBufferInputMixer(unit);
                }
                else if (unit.section == (int)Camel.MIDI.Section.PREAMP)
                {
                    ParseEditBufferInputPreAmp(unit);
                }
                else if (unit.section == (int)Camel.MIDI.Section.MASTER)
                {
                    ParseEditBufferMaster(unit);
                }
                else if (unit.section == (int)Camel.MIDI.Section.EFX_SEND)
                {
                    ParseEditBufferEfxSend(unit);
                }
                else if (unit.section == (int)Camel.MIDI.Section.EXTR_SETTING)
                {
                    // The completion result for the sample rate is not used here.
                    ParseEditBufferExtraSetting(unit);
                }
                else if (unit.section == (int)Camel.MIDI.Section.CONTROL)
                {
                    ParseEditBufferControlSection(unit);
                }
            }
        }

        /// <summary>
        /// Any parameter other than the two rate halves leaves the state unchanged and returns
        /// false.
        /// </summary>
        private static bool ParseEditBufferExtraSetting(CyvaVik.EditBufferUnit_t unit)
        {
            bool received = false;

            switch ((Camel.MIDI.PrmExtr)unit.paramNumber)
            {
                case Camel.MIDI.PrmExtr.SETTING_PAGE1_FS_HIGH:
                    received = Instance.SetSampleRateHigh(unit.paramValue);
                    break;

                case Camel.MIDI.PrmExtr.SETTING_PAGE1_FS_LOW:
                    received = Instance.SetSampleRateLow(unit.paramValue);
                    break;
            }

            return received;

        }

        private static void ParseEditBufferInputPreAmp(CyvaVik.EditBufferUnit_t unit)
        {
            switch ((Camel.MIDI.PrmPreAmp)unit.paramNumber)
            {
                case Camel.MIDI.PrmPreAmp.PHASE: SetInputPhase(unit.channel, unit.paramValue); break;
                case Camel.MIDI.PrmPreAmp.GAIN: SetInputGain(unit.channel, unit.paramValue); break;
                case Camel.MIDI.PrmPreAmp.AUTO: SetAutoGain(unit.channel, unit.paramValue); break;
                case Camel.MIDI.PrmPreAmp.LOCUT: SetLocut(unit.channel, unit.paramValue); break;
                case Camel.MIDI.PrmPreAmp.HI_Z: SetHiZ(unit.channel, unit.paramValue); break;
                case Camel.MIDI.PrmPreAmp.PHANTOM: SetPhantom(unit.channel, unit.paramValue); break;
                case Camel.MIDI.PrmPreAmp.GAIN_MARGIN: SetGainMargin(unit.channel, unit.paramValue); break;
                // LINK is accepted but changes nothing.
                case Camel.MIDI.PrmPreAmp.LINK: break;
                default: break;
            }
        }

        private static void ParseEditBufferControlSection(CyvaVik.EditBufferUnit_t unit)
        {
            switch ((Camel.MIDI.PrmControl)unit.paramNumber)
            {
                // These values are stored directly on Instance, not through the static setters.
                case Camel.MIDI.PrmControl.LOCK_STATUS:
                    Instance.IsClockSourceLocked = unit.paramValue;
                    break;

                case Camel.MIDI.PrmControl.CHANGE_CLK_SOURCE:
                    Instance.ClockSource = unit.paramValue;
                    break;
                case Camel.MIDI.PrmControl.UPSAMPLING:
                    SetUpsamplingEnabled(unit.paramValue);
                    break;
                case Camel.MIDI.PrmControl.OFFMODE_SETTING:
                    Instance.PowerManagementEnabled = unit.paramValue;
                    break;
                case Camel.MIDI.PrmControl.PHONES2_SELECT:
                    SetPhone2AssignedNumber(unit.paramValue);
                    break;
                // ERROR_STATUS and unknown parameters are ignored.
                case Camel.MIDI.PrmControl.ERROR_STATUS:
                default: break;
            }

        }

        private static void ParseEditBufferEfxSend(CyvaVik.EditBufferUnit_t unit)
        {
            switch ((Camel.MIDI.PrmEfxSend)unit.paramNumber)
            {
                case Camel.MIDI.PrmEfxSend.ONOFF: SetSendEffectEnable(unit.channel, unit.paramValue); break;

                case Camel.MIDI.PrmEfxSend.TYPE: SetSendEffectType(unit.channel, unit.paramValue); break;

                default: break;
            }
        }

        private static void ParseEditBufferMaster(CyvaVik.EditBufferUnit_t unit)
        {
            switch ((Camel.MIDI.PrmMaster)unit.paramNumber)
            {
                case Camel.MIDI.PrmMaster.LOOPBACK: SetLoopBack(unit.channel, unit.paramValue); break;

                case Camel.MIDI.PrmMaster.FXRETURN1: SetEfxReturn(unit.channel, unit.paramValue); break;

                case Camel.MIDI.PrmMaster.MUTE: SetMasterMute(unit.channel, unit.paramValue); break;

                case Camel.MIDI.PrmMaster.LEVEL: SetMasterLevel(unit.channel, unit.paramValue); break;

                default: break;
            }
        }

        private static void ParseEditBufferInputMixer(CyvaVik.EditBufferUnit_t unit)
        {
            switch ((Camel.MIDI.PrmInput)unit.paramNumber)
            {
                // Passes on the unit's own section, so the setter writes to the output given by
                // its low four bits.
                case Camel.MIDI.PrmInput.FXSEND1: SetInputEfxSend((Camel.MIDI.Section)unit.section, unit.channel, unit.paramValue); break;

                case Camel.MIDI.PrmInput.PAN: SetInputPan((Camel.MIDI.Section)unit.section, unit.channel, unit.paramValue); break;

                case Camel.MIDI.PrmInput.MUTE: SetMixerInputMute((Camel.MIDI.Section)unit.section, unit.channel, unit.paramValue); break;

                case Camel.MIDI.PrmInput.SOLO: SetMixerInputSolo((Camel.MIDI.Section)unit.section, unit.channel, unit.paramValue); break;

                case Camel.MIDI.PrmInput.LEVEL: SetInputMixLevel((Camel.MIDI.Section)unit.section, unit.channel, unit.paramValue); break;

                // FXSEND2 is accepted but changes nothing.
                case Camel.MIDI.PrmInput.FXSEND2: break;
                default: break;
            }
        }


        private static void ParseEditBufferPlaybackMixer(CyvaVik.EditBufferUnit_t unit)
        {
            switch ((Camel.MIDI.PrmPlayback)unit.paramNumber)
            {
                // Phase and FXSEND1 are given PLAYBACK_MAIN instead of the unit's section, so they
                // always land on the output that code maps to, whatever the unit's section.
                case Camel.MIDI.PrmPlayback.PHASE: SetPlaybackPhase(Camel.MIDI.Section.PLAYBACK_MAIN, unit.channel, unit.paramValue); break;

                case Camel.MIDI.PrmPlayback.FXSEND1: SetPlaybackEfxSend(Camel.MIDI.Section.PLAYBACK_MAIN, unit.channel, unit.paramValue); break;

                // Pan, mute, solo and level go to the output of the unit's own section and change
                // only one unit, not a pair.
                case Camel.MIDI.PrmPlayback.PAN: SetPlaybackPan((Camel.MIDI.Section)unit.section, unit.channel, unit.paramValue); break;

                case Camel.MIDI.PrmPlayback.MUTE: SetMixerPlaybackMute((Camel.MIDI.Section)unit.section, unit.channel, unit.paramValue); break;

                case Camel.MIDI.PrmPlayback.SOLO: SetMixerPlaybackSolo((Camel.MIDI.Section)unit.section, unit.channel, unit.paramValue); break;

                case Camel.MIDI.PrmPlayback.LEVEL: SetPlaybackMixLevel((Camel.MIDI.Section)unit.section, unit.channel, unit.paramValue); break;

                case Camel.MIDI.PrmPlayback.FXSEND2: break;
                case Camel.MIDI.PrmPlayback.LINK: break;

                default: break;

            }
        }


        #endregion
    }



    /// <summary>
    /// The on/off switch and type of one send effect. It is written to XML as an element named
    /// "Unit".
    /// </summary>
    [XmlRoot(ElementName = "Unit", Namespace = "")]
    public class SendEffectParameterUnit
    {
        [XmlElement]
        public ushort OnOff { get; set; }
        [XmlElement]
        public ushort Type { get; set; }

        #region contructor/destructor

        public SendEffectParameterUnit() { Reset(); }
        /// <summary>
        /// Goes through CopyFrom, so param must not be null.
        /// </summary>
        public SendEffectParameterUnit(SendEffectParameterUnit param)
        {
            CopyFrom(param);
        }

        #endregion

        #region operations

        public void Reset()
        {
            OnOff = 0;
            Type = 0;
        }

        /// <summary>
        /// Copies both values, so the target matches param afterwards.
        /// </summary>
        public void CopyFrom(SendEffectParameterUnit param)
        {
            OnOff = param.OnOff;
            Type = param.Type;
        }

        #endregion

    }
}
