/*
 * Drives the shared MIDIManager against a winmm.dll that also exports standin_ functions, which
 * set the port names it reports, read back the parameter values it holds and count the messages it
 * received by kind. StandInDevice, as an xUnit class fixture, connects once per test class,
 * finishes the ID and edit-buffer exchange by hand and disconnects on Dispose. DeviceTests
 * executes view-model commands or MixerParameter setters and polls the values the device side
 * holds with Until. All tests share the MIDIManager singleton and MixerParameter.Instance, so each
 * DeviceTests constructor resets both. DisconnectTests builds its own StandInDevice to time a
 * disconnect while an ID request is pending.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Input;
using Camel;
using Camel.Controls;
using Camel.DataManagement.D268;
using Camel.MIDI;
using Camel.ViewModel;
using CyvaVik;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Connects MIDIManager once, as the Device menu does, to the winmm stand-in (stubs/winmm)
    /// whose port names are the program's own target names.
    /// </summary>
    public class StandInDevice : IDisposable
    {
        /// <summary>
        /// These entry points are found only in the winmm.dll the tests load; standin_get_param
        /// takes a section, a channel and a parameter number, and standin_message_count takes a
        /// message kind given by its enum value.
        /// </summary>
        [DllImport("winmm.dll")] public static extern void standin_set_port_names(string outName, string inName);
        [DllImport("winmm.dll")] public static extern int standin_get_param(int section, int channel, int param);
        [DllImport("winmm.dll")] public static extern int standin_message_count(int kind);
        [DllImport("winmm.dll")] public static extern void standin_reset();

        public readonly List<DevicePortInfo> Ports;
        public readonly bool Connected;
        /// <summary>
        /// The handshake counts are taken inside the constructor because every DeviceTests
        /// constructor calls standin_reset, which would clear them before a test could read them.
        /// </summary>
        public readonly int IdRequests, DumpRequests;

        public StandInDevice()
        {
            MIDIManager m = MIDIManager.SharedMIDIManager;
            // Each port name joins the first entries of the _2 and _1 target name tables, so
            // MIDIManager's name matching finds one output and one input; the first test expects
            // exactly that single pair, at index 0 for both.
            standin_set_port_names(Name("OUT_2") + " " + Name("OUT_1"), Name("IN_2") + " " + Name("IN_1"));
            // Clearing before the port list is built makes the handshake counts start from zero.
            standin_reset();
            // A copy, so later UpdateDevicePortList calls can't change what the first test checks.
            Ports = new List<DevicePortInfo>(m.UpdateDevicePortList());
            m.ConnectAtIndex(0);
            // Ports[0] throws if no pair was found, so a name mismatch fails the fixture here
            // rather than in a test.
            Connected = m.IsConnecting(Ports[0]);

            // The dispatcher stays unset under Mono, so the ID reply is never posted to the UI
            // thread: the test does its part, signalling the waiting ID request and, once the dump
            // request is out, releasing the send semaphore as the posted result would.
            Until(() => standin_message_count((int)UnivSysExSubID_t.UNIV_SYS_EX_SUB_ID_ID_REQUEST) > 0);
            // Waiting until the ID request has been counted first means the signal reaches a
            // request that is already waiting on the handle.
            Private<CyvaVik.MIDIOut.MIDIOutputPortHandle>("_handleOut").Signal();
            Until(() => standin_message_count((int)FunctionCode_t.FUNC_CODE_EDIT_BUF_DUMP_REQ) > 0);
            // Both counts are read after the dump request was seen, so each includes its message;
            // the first test expects 1 for each.
            IdRequests = standin_message_count((int)UnivSysExSubID_t.UNIV_SYS_EX_SUB_ID_ID_REQUEST);
            DumpRequests = standin_message_count((int)FunctionCode_t.FUNC_CODE_EDIT_BUF_DUMP_REQ);
            Private<Semaphore>("_semaphore").Release();
        }

        public void Dispose()
        {
            // Disconnecting here lets the next fixture, or DisconnectTests, connect the singleton
            // afresh.
            MIDIManager.SharedMIDIManager.Disconnect();
        }

        static string Name(string suffix)
        {
            // Reads a private instance field of MIDIManager by reflection and takes its first
            // name; if the field is renamed, GetField returns null and this throws.
            return ((string[])typeof(MIDIManager).GetField("TARGET_DEVICE_NAMES_" + suffix, BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(MIDIManager.SharedMIDIManager))[0];
        }

        internal static T Private<T>(string field)
        {
            // The same reflection for any private field; a T that doesn't match the field's type
            // throws InvalidCastException.
            return (T)typeof(MIDIManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MIDIManager.SharedMIDIManager);
        }

        /// <summary>Sends are asynchronous: waits up to 2 s for the condition.</summary>
        public static bool Until(Func<bool> condition)
        {
            // 200 tries 10 ms apart give about 2 s; the condition is checked once more after the
            // loop so a change during the last sleep still counts. A timeout returns false instead
            // of throwing, so callers that ignore the result go on.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(10);
            }
            return condition();
        }
    }

    public class DeviceTests : IClassFixture<StandInDevice>
    {
        readonly StandInDevice device;
        static MainViewModel Main => MainViewModel.Instance;

        /// <summary>
        /// xUnit makes a new DeviceTests for each test but keeps one fixture, so every test starts
        /// from reset mixer memory and cleared device-side state on a connection that stays open.
        /// </summary>
        public DeviceTests(StandInDevice device)
        {
            this.device = device;
            MixerParameter.Instance.Reset();
            StandInDevice.standin_reset();
        }

        /// <summary>The value the stand-in holds, once it has one equal to expected (or after 2 s).</summary>
        static int Param(int section, int channel, int param, int expected)
        {
            StandInDevice.Until(() => StandInDevice.standin_get_param(section, channel, param) == expected);
            // Returns the value read after the wait, so a mismatch shows the actual value in
            // Assert.Equal instead of a bare timeout.
            return StandInDevice.standin_get_param(section, channel, param);
        }

        [Fact]
        public void DeviceMenuFindsThePortsAndConnectingAsksForIdAndEditBuffer()
        {
            Assert.Single(device.Ports);
            Assert.Equal(0, device.Ports[0].OutputPortIndex);
            Assert.Equal(0, device.Ports[0].InputPortIndex);
            Assert.True(device.Connected);
            Assert.Equal(1, device.IdRequests);
            Assert.Equal(1, device.DumpRequests);
        }

        /// <summary>
        /// Each row names a view-model property prefix and a command, the section, channel and
        /// parameter the device should change, the data the control carries, the raw value expected
        /// on the device and whether the channel's stereo partner must change too.
        /// </summary>
        [Theory]
        [InlineData("InputPreAmp", "GainCommand", Section.PREAMP, 3, PrmPreAmp.GAIN, 40.0, 40, false)]
        [InlineData("InputPreAmp", "AutoGainCommand", Section.PREAMP, 2, PrmPreAmp.AUTO, null, 1, false)]
        [InlineData("InputPreAmp", "HiZCommand", Section.PREAMP, 1, PrmPreAmp.HI_Z, true, 1, false)]
        [InlineData("InputPreAmp", "LocutCommand", Section.PREAMP, 2, PrmPreAmp.LOCUT, true, 1, false)]
        [InlineData("InputPreAmp", "PhaseCommand", Section.PREAMP, 8, PrmPreAmp.PHASE, true, 1, true)]
        [InlineData("InputPreAmp", "PhantomCommand", Section.PREAMP, 0, PrmPreAmp.PHANTOM, true, 1, false)]
        [InlineData("InputPreAmp", "GainMarginCommand", Section.PREAMP, 0, PrmPreAmp.GAIN_MARGIN, SwitchState.Left, 0, false)]
        [InlineData("Mixer", "PanCommand", Section.INPUT_LINE56, 8, PrmInput.PAN, 30.0, 30, true)]
        [InlineData("Mixer", "MixLevelCommand", Section.INPUT_LINE56, 8, PrmInput.LEVEL, -6.0, 0x3E80, true)]
        [InlineData("Mixer", "EfxSendCommand", Section.INPUT_MAIN, 8, PrmInput.FXSEND1, -10.0, 0x3D80, true)]
        [InlineData("Mixer", "MuteCommand", Section.INPUT_LINE56, 8, PrmInput.MUTE, true, 1, true)]
        [InlineData("Mixer", "SoloCommand", Section.INPUT_LINE56, 2, PrmInput.SOLO, true, 1, false)]
        [InlineData("Mixer", "PanCommand", Section.PLAYBACK_LINE56, 4, PrmPlayback.PAN, 70.0, 70, true)]
        [InlineData("Mixer", "MixLevelCommand", Section.PLAYBACK_LINE56, 4, PrmPlayback.LEVEL, -6.0, 0x3E80, true)]
        [InlineData("Mixer", "EfxSendCommand", Section.PLAYBACK_MAIN, 4, PrmPlayback.FXSEND1, -10.0, 0x3D80, true)]
        [InlineData("Mixer", "MuteCommand", Section.PLAYBACK_LINE56, 4, PrmPlayback.MUTE, true, 1, true)]
        [InlineData("Mixer", "SoloCommand", Section.PLAYBACK_LINE56, 4, PrmPlayback.SOLO, true, 1, true)]
        [InlineData("Mixer", "PlaybackPhaseCommand", Section.PLAYBACK_MAIN, 4, PrmPlayback.PHASE, true, 1, true)]
        [InlineData("Master", "MasterLevelCommand", Section.MASTER, 3, PrmMaster.LEVEL, -6.0, 0x3E80, false)]
        [InlineData("Master", "MuteCommand", Section.MASTER, 3, PrmMaster.MUTE, false, 1, false)]
        [InlineData("Master", "EfxReturnCommand", Section.MASTER, 3, PrmMaster.FXRETURN1, -10.0, 0x3D80, false)]
        [InlineData("Master", "EfxTypeCommand", Section.EFX_SEND, 0, PrmEfxSend.TYPE, 3.0, 3, false)]
        [InlineData("Control", "LoopBackCommand", Section.MASTER, 0, PrmMaster.LOOPBACK, true, 1, false)]
        public void ControlReachesTheDevice(string viewModel, string command, Section section, int channel, object param, object data, int expected, bool stereo)
        {
            // The output bus is chosen as the output selector would; master controls carry it as
            // their channel.
            Main.MixerSection = (MixerSection)(section == Section.MASTER ? channel : (int)section & 0x0F);
            // "Mixer" finds MixerViewModel, and so on; a prefix with no such property gives null
            // and the next line throws.
            object vm = typeof(MainViewModel).GetProperty(viewModel + "ViewModel").GetValue(Main);
            ICommand cmd = (ICommand)vm.GetType().GetProperty(command).GetValue(vm);

            // The parameter arrives typed as object, so Convert.ToInt32 turns the enum into its
            // number for TestControl, which stands where the clicked control would.
            cmd.Execute(new TestControl(section, channel, Convert.ToInt32(param), data));

            Assert.Equal(expected, Param((int)section, channel, Convert.ToInt32(param), expected));
            if (stereo)
            {
                // Stereo rows check channel + 1 as well: channel 8 checks 8 and 9, channel 4
                // checks 4 and 5.
                Assert.Equal(expected, Param((int)section, channel + 1, Convert.ToInt32(param), expected));
            }
        }

        [Fact]
        public void ClockSourceReachesTheDevice()
        {
            Main.ControlViewModel.ClockSourceCommand.Execute((ushort)ClockSource.ADAT);

            Assert.Equal((int)ClockSource.ADAT, Param((int)Section.CONTROL, 0, (int)PrmControl.CHANGE_CLK_SOURCE, (int)ClockSource.ADAT));
        }

        [Fact]
        public void FactoryResetRestoresTheDeviceDefaults()
        {
            StandInDevice.standin_reset();

            // Called on MIDIManager directly with all three arguments null, so no view model is
            // involved; the assertion waits for GAIN_MARGIN 1 on preamp channel 0.
            MIDIManager.SharedMIDIManager.SendSysexFactoryResetRequest(null, null, null);

            Assert.Equal(1, Param((int)Section.PREAMP, 0, (int)PrmPreAmp.GAIN_MARGIN, 1));
        }

        [Fact]
        public void Phone2SourceReachesTheDevice()
        {
            Main.Phone2AssignCommand.Execute(3);

            Assert.Equal(3, Param((int)Section.CONTROL, 0, (int)PrmControl.PHONES2_SELECT, 3));
        }

        /// <summary>
        /// The effect alert's answers: OK turns upsampling off so the effect can stay on; Cancel
        /// turns the effect off. Either way the whole memory goes out.
        /// </summary>
        [Theory]
        [InlineData("OK", 1)]
        [InlineData("Cancel", 0)]
        public void EffectOnOffReachesTheDevice(string answer, int effect)
        {
            // Upsampling is on in memory and the effect marked on before the answer, so both
            // answers have something to change.
            MixerParameter.SetUpsamplingEnabled(1);
            Main.MasterViewModel.EfxEnable = true;

            Main.EfxEnableCommand.Execute(answer);

            Assert.Equal(effect, Param((int)Section.EFX_SEND, 0, (int)PrmEfxSend.ONOFF, effect));
            // OK expects upsampling 0; Cancel expects -1, the same value the last test expects for
            // a parameter that was not sent.
            int upsampling = answer == "OK" ? 0 : -1;
            Assert.Equal(upsampling, Param((int)Section.CONTROL, 0, (int)PrmControl.UPSAMPLING, upsampling));
        }

        [Theory]
        [InlineData("Solos", 1)]
        [InlineData("Mutes", 0)]
        public void ClearSolosAndMutesReachTheDevice(string what, int param)
        {
            Main.MixerSection = MixerSection.LineOut34;
            // param both picks which flags are set and is the parameter number read back
            // afterwards.
            if (param == 1)
            {
                MixerParameter.SetMixerInputSolo(2, 1);
                MixerParameter.SetMixerPlaybackSolo(4, 1);
            }
            else
            {
                MixerParameter.SetMixerInputMute(2, 1);
                MixerParameter.SetMixerPlaybackMute(4, 1);
            }

            Main.ClearCommand.Execute(what);

            Assert.Equal(0, Param((int)Section.INPUT_LINE34, 2, param, 0));
            Assert.Equal(0, Param((int)Section.PLAYBACK_LINE34, 4, param, 0));
            // Only playback channel 4 was set, yet channel 5 must read 0 too, so the clear reaches
            // the pair's second channel.
            Assert.Equal(0, Param((int)Section.PLAYBACK_LINE34, 5, param, 0));
        }

        [Fact]
        public void UnmutingAPlaybackPairDuringAnInputSoloReachesBothChannels()
        {
            Main.MixerSection = MixerSection.LineOut34;
            MixerParameter.SetMixerInputSolo(2, 1);

            // With an input solo active, unmuting playback channel 6 must still reach both 6 and
            // its partner 7.
            Main.MixerViewModel.MuteCommand.Execute(new TestControl(Section.PLAYBACK_LINE34, 6, (int)PrmPlayback.MUTE, false));

            Assert.Equal(0, Param((int)Section.PLAYBACK_LINE34, 6, (int)PrmPlayback.MUTE, 0));
            Assert.Equal(0, Param((int)Section.PLAYBACK_LINE34, 7, (int)PrmPlayback.MUTE, 0));
        }

        [Fact]
        public void MemoryParametersReachTheDeviceAsOneEditBuffer()
        {
            // These setters change memory only; nothing reaches the device until
            // SendMemoryParameters.
            MixerParameter.SetInputGain(0, 11);
            // The stored mixer section decides the bus, so the playback pan is read back under
            // PLAYBACK_ADAT78.
            MixerParameter.SetMixerSection((int)MixerSection.ADAT78);
            MixerParameter.SetPlaybackPan(18, 77);
            MixerParameter.SetMasterLevel(9, 500);
            MixerParameter.SetPhone2AssignedNumber(2);

            MIDIManager.SendMemoryParameters();

            // Exactly one dump must arrive; after that the values are read once without Param,
            // since the dump carries them all.
            Assert.True(StandInDevice.Until(() => StandInDevice.standin_message_count((int)FunctionCode_t.FUNC_CODE_EDIT_BUF_DUMP) == 1));
            Assert.Equal(11, StandInDevice.standin_get_param((int)Section.PREAMP, 0, (int)PrmPreAmp.GAIN));
            // Index 18 given to SetPlaybackPan is read back on channel 19; this assertion pins
            // that mapping.
            Assert.Equal(77, StandInDevice.standin_get_param((int)Section.PLAYBACK_ADAT78, 19, (int)PrmPlayback.PAN));
            Assert.Equal(500, StandInDevice.standin_get_param((int)Section.MASTER, 9, (int)PrmMaster.LEVEL));
            Assert.Equal(2, StandInDevice.standin_get_param((int)Section.CONTROL, 0, (int)PrmControl.PHONES2_SELECT));
        }

        [Fact]
        public void MixerSectionParametersReachTheDeviceForThatBusOnly()
        {
            MixerParameter.SetMixerInputSolo(Section.INPUT_SPDIF, 17, 1);
            MixerParameter.SetPlaybackMixLevel(Section.PLAYBACK_SPDIF, 0, 123);

            // Sends only the SPDIF bus's parameters.
            MIDIManager.SendMixerSectionParameters((int)MixerSection.SPDIF);

            Assert.True(StandInDevice.Until(() => StandInDevice.standin_message_count((int)FunctionCode_t.FUNC_CODE_EDIT_BUF_DUMP) == 1));
            Assert.Equal(1, StandInDevice.standin_get_param((int)Section.INPUT_SPDIF, 17, (int)PrmInput.SOLO));
            Assert.Equal(123, StandInDevice.standin_get_param((int)Section.PLAYBACK_SPDIF, 0, (int)PrmPlayback.LEVEL));
            // INPUT_MAIN belongs to another bus, so its pan must stay unset at -1.
            Assert.Equal(-1, StandInDevice.standin_get_param((int)Section.INPUT_MAIN, 0, (int)PrmInput.PAN));
        }
    }

    /// <summary>
    /// Disconnecting, as on closing or a device change, while the ID exchange still waits for its
    /// reply.
    /// </summary>
    public class DisconnectTests
    {
        [Fact]
        public void DisconnectDuringAnIdExchangeDoesNotWaitForTheUiThread()
        {
            // A fresh connection of its own; the using block calls Dispose, which disconnects
            // again after the test's own Disconnect.
            using (new StandInDevice())
            {
                MIDIManager m = MIDIManager.SharedMIDIManager;
                // The connect exchange ends once the device has taken the dump request.
                StandInDevice.Until(() => StandInDevice.Private<object>("_currentState").ToString() == "CommStateIdle");
                m.SendSysexIDRequest(null, null, null);
                // More than one, because the connect exchange already counted one ID request.
                Assert.True(StandInDevice.Until(() => StandInDevice.standin_message_count((int)UnivSysExSubID_t.UNIV_SYS_EX_SUB_ID_ID_REQUEST) > 1));

                var watch = System.Diagnostics.Stopwatch.StartNew();
                m.Disconnect();

                // A disconnect held up waiting for the pending reply would pass the 5 s bound; the
                // message reports the time taken.
                Assert.True(watch.ElapsedMilliseconds < 5000, watch.ElapsedMilliseconds + " ms");
                Assert.False(m.IsConnecting());
                // The result posted to the UI thread would give the send lock back.
                StandInDevice.Private<Semaphore>("_semaphore").Release();
            }
        }
    }
}
