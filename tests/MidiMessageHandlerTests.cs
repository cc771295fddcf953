/*
 * Checks the D268 SysEx handling from raw bytes to view-model state. Byte arrays shaped like
 * device replies are fed through MIDIManager's receive path to test buffering, or parsed step by
 * step with the handler's analyze and allocate methods. The parsed units are then handed to
 * MainViewModel, whose mixer values the tests read back. Several tests also build outgoing
 * messages from the same units and compare them byte for byte with the input. MainViewModel,
 * MixerParameter's section and MIDIManager are shared instances, so state set by one test is seen
 * by the next.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Camel.DataManagement.D268;
using Camel.MIDI;
using Camel.ViewModel;
using CyvaVik;
using CyvaVik.MIDIMessageHandler;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The SysEx messages as the device sends them, parsed the way MIDIManager parses them and
    /// handed to the view models the way App hands them on.
    /// </summary>
    public class MidiMessageHandlerTests
    {
        /// <summary>
        /// One handler per test instance, made for the D268 device ID that
        /// IdentityReplyGivesDeviceIdAndVersion expects back in the parsed device info.
        /// </summary>
        private readonly MIDIMessageHandler_Windows handler = MIDIMessageHandlerFactory.CreateHandler(SysExConst.ZM_DEVICE_ID_D268);

        /// <summary>
        /// xUnit builds a new instance for every test, so the main out is chosen again before each
        /// one runs.
        /// </summary>
        public MidiMessageHandlerTests()
        {
            // Other tests leave another output bus chosen; these read the main out.
            MixerParameter.SetMixerSection((int)Camel.MixerSection.MainOut);
        }

        /// <summary>
        /// A universal identity reply, which the test at the end shows is parsed to the D268 ID and
        /// version "1.00".
        /// </summary>
        private static readonly byte[] IdentityReply =
            { 0xF0, 0x7E, 0x00, 0x06, 0x02, 0x52, 0x6C, 0x00, 0x00, 0x00, (byte)'1', (byte)'.', (byte)'0', (byte)'0', 0xF7 };

        // Input mixer (main out) ch 3 mute on, ch 4 mute off, preamp ch 0 gain 163.
        private static readonly byte[] EditBufferDump =
            { 0xF0, 0x52, 0x00, 0x6C, 0x28, 0x00, 0x03, 0x20, 0x03, 0x00, 0x00, 0x01, 0x20, 0x04, 0x00, 0x00, 0x00, 0x10, 0x00, 0x00, 0x01, 0x23, 0xF7 };

        /// <summary>
        /// The message is 5 header bytes, 66 two-byte values and the end byte, 138 bytes in all.
        /// Each value is split into a high part (i * 100 &gt;&gt; 7) and a low 7-bit part. For
        /// example, i = 45 gives 4500 = 35 * 128 + 20, so the bytes are 35 and 20.
        /// </summary>
        private static byte[] GlobalSettingDump()
        {
            // 46 level-meter values and an L/R pair for each of the 10 output buses, value i = i * 100.
            return new byte[] { 0xF0, 0x52, 0x00, 0x6C, 0x2A }
                .Concat(Enumerable.Range(0, 66).SelectMany(i => new[] { (byte)(i * 100 >> 7), (byte)(i * 100 & 0x7F) }))
                .Concat(new byte[] { 0xF7 }).ToArray();
        }

        /// <summary>
        /// Feeds bytes to MIDIManager the way a driver buffer arrives: through a MidiHdr that
        /// points at unmanaged memory with the whole length recorded.
        /// </summary>
        private static void Receive(byte[] bytes)
        {
            // The header carries a pointer, not an array, so the bytes need a copy in unmanaged
            // memory.
            IntPtr data = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, data, bytes.Length);
                MIDIManager.SharedMIDIManager.MIDIReceived(new MidiHdr { lpData = data, dwBufferLength = bytes.Length, dwBytesRecorded = bytes.Length });
            }
            finally
            {
                // Frees the memory once MIDIReceived returns, or if it throws. Anything the
                // manager keeps must already be copied out by then.
                Marshal.FreeHGlobal(data);
            }
        }

        /// <summary>
        /// Reads MIDIManager's private _rcvBuffer by reflection. It holds the bytes kept back from
        /// a receive, so a test can see what is waiting for the rest of a message.
        /// </summary>
        private static byte[] PendingBytes()
        {
            return (byte[])typeof(MIDIManager).GetField("_rcvBuffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MIDIManager.SharedMIDIManager);
        }

        [Fact]
        public void ReceivedBuffersAreJoinedAndParsed()
        {
            // The global dump is 138 bytes long. Only its first 40 go into the first receive, so
            // that message is left incomplete.
            byte[] global = GlobalSettingDump();
            byte[] first = new byte[] { 0x01, 0x02 }
                .Concat(IdentityReply)
                .Concat(new byte[] { 0xF0, 0x52, 0x00, 0x6C, 0x28, 0xF7 })   // too short: dropped, not parsed
                .Concat(EditBufferDump)
                .Concat(global.Take(40)).ToArray();

            // From the first buffer, the two stray leading bytes, the identity reply, the
            // too-short message and the edit buffer dump are all used up. Only the unfinished
            // global dump should remain.
            Receive(first);
            // The kept bytes must be exactly the 40-byte start of the split message.
            Assert.Equal(global.Take(40), PendingBytes());

            // Sends the other 98 bytes plus one stray trailing byte. The joined dump then
            // completes, and the stray byte is not kept either.
            Receive(global.Skip(40).Concat(new byte[] { 0x03 }).ToArray());
            Assert.Empty(PendingBytes());
        }

        [Fact]
        public void EditBufferDumpSetsTheMixerState()
        {
            // Two leading bytes put the message at offset 2, which checks that the handler reads
            // from start rather than from index 0.
            byte[] data = new byte[] { 0x05, 0x06 }.Concat(EditBufferDump).ToArray();
            ushort start = 2, length = (ushort)EditBufferDump.Length;
            // Starts as Error. These calls' status is not asserted here.
            ZMIDIReturn_t status = ZMIDIReturn_t.ZMIDIReturnError;

            Assert.Equal(SysExType_t.SYS_EX_TYPE_NORMAL, handler.AnalyzeSysExType(data, start, length, ref status));
            Assert.Equal(FunctionCode_t.FUNC_CODE_EDIT_BUF_DUMP, handler.AnalyzeSysExFunctionCode(data, start, length, ref status));
            // Passes the bytes from seven past the message start onward, with the unit count the
            // handler reads from the message itself.
            EditBuffer_t editBuffer = handler.AllocateEditBuffer(data.Skip(start + 7).ToArray(), handler.GetNumberOfReceivedEditBufferUnit(data, start));

            EditBuffer_t expected = handler.CreateEditBuffer();
            handler.AppendEditBufferUnit(ref expected, handler.CreateEditBufferUnit(Section.INPUT_MAIN, 3, (byte)PrmInput.MUTE, 1));
            handler.AppendEditBufferUnit(ref expected, handler.CreateEditBufferUnit(Section.INPUT_MAIN, 4, (byte)PrmInput.MUTE, 0));
            handler.AppendEditBufferUnit(ref expected, handler.CreateEditBufferUnit(Section.PREAMP, 0, (byte)PrmPreAmp.GAIN, 163));
            // The units parsed from the dump must match the three built by hand, in the same
            // order.
            Assert.Equal(expected.editBufferUnit, editBuffer.editBufferUnit);
            // Round trip: building a message from the hand-made units must give back the exact
            // dump bytes.
            Assert.Equal(EditBufferDump, handler.AllocateEditBufferMessage(expected).data);
            Assert.Equal(new byte[] { 0xF0, 0x52, 0x00, 0x6C, 0x29, 0xF7 }, handler.AllocateEditBufferDumpRequestMessage().data);

            // Handed on as App does. Because the constructor chose the main out, InputMute reads
            // the main-out mutes.
            MainViewModel.Instance.ReceiveEditBuffer(editBuffer);
            Assert.True(MainViewModel.Instance.MixerViewModel.InputMute[3]);
            Assert.False(MainViewModel.Instance.MixerViewModel.InputMute[4]);
            Assert.Equal(163, MainViewModel.Instance.InputPreAmpViewModel.InputGain[0]);
        }

        [Fact]
        public void ParameterChangeSetsTheGain()
        {
            // The same message is parsed and then rebuilt, so it serves as both input and expected
            // output.
            byte[] data = { 0xF0, 0x52, 0x00, 0x6C, 0x31, 0x10, 0x01, 0x00, 0x01, 0x48, 0xF7 };   // preamp ch 1 gain 200
            ZMIDIReturn_t status = ZMIDIReturn_t.ZMIDIReturnError;

            Assert.Equal(FunctionCode_t.FUNC_CODE_PARAM_CHANGE, handler.AnalyzeSysExFunctionCode(data, 0, (ushort)data.Length, ref status));
            // Skips the five header bytes and reads a single unit from the body.
            EditBufferUnit_t unit = handler.AllocateEditBufferUnit(data.Skip(5).ToArray(), 1)[0];
            Assert.Equal(data, handler.AllocateParameterChangeMessage(unit.section, unit.channel, unit.paramNumber, unit.paramValue).data);

            MainViewModel.Instance.ReceiveParamChange(unit);
            Assert.Equal(200, MainViewModel.Instance.InputPreAmpViewModel.InputGain[1]);
        }

        [Fact]
        public void IdentityReplyGivesDeviceIdAndVersion()
        {
            ushort length = (ushort)IdentityReply.Length;
            ZMIDIReturn_t status = ZMIDIReturn_t.ZMIDIReturnError;

            // The identity reply is classed as a universal non-real-time message, not a normal
            // one.
            Assert.Equal(SysExType_t.SYS_EX_TYPE_UNIV_NON_RT, handler.AnalyzeSysExType(IdentityReply, 0, length, ref status));
            Assert.Equal(UnivSysExSubID_t.UNIV_SYS_EX_SUB_ID_ID_REPLY, handler.AnalyzeUniversalSysExSubID(IdentityReply, 0, length, ref status));
            DeviceInfo_t info = handler.AllocateDeviceInfo(IdentityReply, 0, length);
            Assert.Equal(SysExConst.ZM_DEVICE_ID_D268, info.deviceID);
            Assert.Equal("1.00", info.versionStr);
            // The version text "1.00" must also parse to the number 1.0.
            Assert.Equal(1.0f, info.version);

            // The request this side sends to ask for an identity reply. The last test expects this
            // message to be unknown when analyzed as a reply.
            Assert.Equal(new byte[] { 0xF0, 0x7E, 0x7F, 0x06, 0x01, 0xF7 }, handler.AllocateUniversalSysExMessage(
                UnivSysExSubID_t.UNIV_SYS_EX_SUB_ID_ID_GENERAL_INFO, UnivSysExSubID_t.UNIV_SYS_EX_SUB_ID_ID_REQUEST).data);
        }

        [Fact]
        public void GlobalSettingDumpSetsTheLevelMeters()
        {
            byte[] data = GlobalSettingDump();
            ZMIDIReturn_t status = ZMIDIReturn_t.ZMIDIReturnError;

            Assert.Equal(FunctionCode_t.FUNC_CODE_GLOBAL_SETTING_DUMP, handler.AnalyzeSysExFunctionCode(data, 0, (ushort)data.Length, ref status));
            // The count comes from the total length alone. For 138 bytes it must be 66, the number
            // of generated values.
            ushort count = handler.GetNumberOfReceivedGlobalSetting((ushort)data.Length);
            Assert.Equal(66, count);

            // Chosen before the values are handed on, because meters 46 and 47 show the pair of
            // the chosen bus.
            MixerParameter.SetMixerSection((int)Camel.MixerSection.LineOut56);
            MainViewModel.Instance.ReceiveGlobalSetting(handler.AllocateGlobalSetting(data.Skip(5).ToArray(), count));
            // Values up to index 45 go straight to the meter of the same index, so meter 45 holds
            // 45 * 100.
            Assert.Equal(4500, MainViewModel.Instance.LevelMeterValue[45]);
            // With LineOut56 chosen, the test expects values 52 and 53 (5200 and 5300) at meters
            // 46 and 47.
            Assert.Equal(5200, MainViewModel.Instance.LevelMeterValue[46]);   // the chosen bus's pair
            Assert.Equal(5300, MainViewModel.Instance.LevelMeterValue[47]);
        }

        [Fact]
        public void ForeignAndShortMessagesAreNotParsed()
        {
            // Identical to the valid parameter change in ParameterChangeSetsTheGain except for the
            // fourth byte.
            byte[] otherDevice = { 0xF0, 0x52, 0x00, 0x6B, 0x31, 0x10, 0x01, 0x00, 0x01, 0x48, 0xF7 };
            // The same parameter change cut short before its value bytes.
            byte[] shortChange = { 0xF0, 0x52, 0x00, 0x6C, 0x31, 0x10, 0x01, 0x00, 0xF7 };
            byte[] identityRequest = { 0xF0, 0x7E, 0x7F, 0x06, 0x01, 0xF7 };
            // Starts as Complete, so the final check shows the failed analysis set it to Error.
            ZMIDIReturn_t status = ZMIDIReturn_t.ZMIDIReturnComplete;

            Assert.Equal(SysExType_t.SYS_EX_TYPE_UNKNOWN, handler.AnalyzeSysExType(otherDevice, 0, (ushort)otherDevice.Length, ref status));
            Assert.Equal(FunctionCode_t.FUNC_CODE_EX_UNKNOWN, handler.AnalyzeSysExFunctionCode(shortChange, 0, (ushort)shortChange.Length, ref status));
            Assert.Equal(UnivSysExSubID_t.UNIV_SYS_EX_UNKNOWN, handler.AnalyzeUniversalSysExSubID(identityRequest, 0, (ushort)identityRequest.Length, ref status));
            Assert.Equal(ZMIDIReturn_t.ZMIDIReturnError, status);
        }
    }
}
