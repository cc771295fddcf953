/*
 * Builds the SysEx messages sent to the device and parses those it sends back. Incoming data is
 * classified in stages: AnalyzeSysExType separates universal from vendor messages, then
 * AnalyzeSysExFunctionCode or AnalyzeUniversalSysExSubID checks the kind against a minimum length.
 * The Allocate and GetNumber readers then use fixed offsets that those length checks cover.
 * Outgoing vendor messages are assembled by CreateMessage around a payload of 5-byte units written
 * by WriteUnit. Each multi-byte value goes through Encode14Bit or Decode14Bit. The single device
 * ID given at construction is required on incoming vendor messages and written into outgoing ones.
 */
using System;
using System.Globalization;
using System.Text;

namespace CyvaVik.MIDIMessageHandler
{
    /// <summary>
    /// デバイスとやり取りするSysExメッセージの作成と解析。
    /// </summary>
    /// <remarks>
    /// Vendor message: F0 52 00 (device ID) (function code) (payload) F7.
    /// One edit-buffer unit is 5 bytes: section, channel, parameter, value bits 13-7, value bits
    /// 6-0. A parameter change carries one unit; an edit-buffer dump carries a 2-byte unit count
    /// and then the units; a global-setting dump carries 2-byte values.
    /// </remarks>
    public class MIDIMessageHandler_Windows
    {
        // メッセージ内の位置
        private const int INDEX_MANUFACTURE_ID = 1;
        private const int INDEX_DEVICE_ID = 3;
        private const int INDEX_FUNCTION_CODE = 4;
        private const int INDEX_PAYLOAD = 5;
        /// <summary>
        /// Universal messages hold their two sub-IDs where vendor messages hold the device ID and
        /// the function code.
        /// </summary>
        private const int INDEX_UNIV_SUB_ID_1 = 3;
        private const int INDEX_UNIV_SUB_ID_2 = 4;
        private const int INDEX_ID_REPLY_DEVICE_ID = 6;
        private const int INDEX_ID_REPLY_VERSION = 10;

        private const int UNIT_SIZE = 5;
        private const int VERSION_SIZE = 4;

        // 最短のメッセージ長（F0からF7まで）
        private const int EDIT_BUF_DUMP_MIN_LENGTH = 8;
        /// <summary>
        /// 8 is the 5-byte header, a 2-byte unit count and F7, so a dump of zero units. 11 is the
        /// header, one unit and F7. 6 is the header and F7 with no values. 15 is the identity reply
        /// laid out above AllocateDeviceInfo: version bytes 10 to 13, then F7 at 14.
        /// </summary>
        private const int PARAM_CHANGE_LENGTH = 11;
        private const int GLOBAL_SETTING_MIN_LENGTH = 6;
        private const int ID_REPLY_LENGTH = 15;

        /// <summary>
        /// Acts both as the filter on incoming vendor messages and as the device ID written into
        /// each outgoing vendor message.
        /// </summary>
        private byte _deviceID;

        public MIDIMessageHandler_Windows(byte deviceID)
        {
            _deviceID = deviceID;
        }

        #region 解析

        /// <summary>
        /// A vendor message counts only when it has this handler's manufacturer and device ID.
        /// </summary>
        public SysExType_t AnalyzeSysExType(byte[] data, ushort startIndex, ushort length, ref ZMIDIReturn_t status)
        {
            // Set to Complete first and replaced by Error only when neither check below matches,
            // so both recognised kinds return Complete.
            status = ZMIDIReturn_t.ZMIDIReturnComplete;

            // Universal is tested first. The minimum of 6 keeps index 1, and index 3 below, inside
            // the message, so a 4-byte fragment comes back Unknown.
            if (length >= 6 && data[startIndex + 1] == SysExConst.UNIV_SYS_EX_HEADER)
            {
                return SysExType_t.SYS_EX_TYPE_UNIV_NON_RT;
            }

            // A message with the right manufacturer but another device ID falls through to
            // Unknown, like any foreign message.
            if (length >= 6 && data[startIndex + INDEX_MANUFACTURE_ID] == SysExConst.MANUFACTURE_ID
                && data[startIndex + INDEX_DEVICE_ID] == _deviceID)
            {
                return SysExType_t.SYS_EX_TYPE_NORMAL;
            }

            status = ZMIDIReturn_t.ZMIDIReturnError;
            return SysExType_t.SYS_EX_TYPE_UNKNOWN;
        }

        /// <summary>
        /// Returns the function code of a message the device sends, or FUNC_CODE_EX_UNKNOWN when
        /// the code is not one of them or the message is too short for it.
        /// </summary>
        public FunctionCode_t AnalyzeSysExFunctionCode(byte[] data, ushort startIndex, ushort length, ref ZMIDIReturn_t status)
        {
            FunctionCode_t functionCode = (FunctionCode_t)data[startIndex + INDEX_FUNCTION_CODE];
            int minLength;

            // Each code the device sends has a minimum length. Any other code gets int.MaxValue,
            // which no ushort length reaches, so it always fails the check.
            switch (functionCode)
            {
                case FunctionCode_t.FUNC_CODE_EDIT_BUF_DUMP: minLength = EDIT_BUF_DUMP_MIN_LENGTH; break;
                case FunctionCode_t.FUNC_CODE_GLOBAL_SETTING_DUMP: minLength = GLOBAL_SETTING_MIN_LENGTH; break;
                case FunctionCode_t.FUNC_CODE_PARAM_CHANGE: minLength = PARAM_CHANGE_LENGTH; break;
                default: minLength = int.MaxValue; break;
            }

            // Example: a 10-byte parameter change is one byte short of 11 and returns
            // FUNC_CODE_EX_UNKNOWN with Error.
            if (length < minLength)
            {
                status = ZMIDIReturn_t.ZMIDIReturnError;
                return FunctionCode_t.FUNC_CODE_EX_UNKNOWN;
            }

            status = ZMIDIReturn_t.ZMIDIReturnComplete;
            return functionCode;
        }

        /// <summary>
        /// Only the identity reply (General Information / ID reply) is recognised.
        /// </summary>
        public UnivSysExSubID_t AnalyzeUniversalSysExSubID(byte[] data, ushort startIndex, ushort length, ref ZMIDIReturn_t status)
        {
            // 15 bytes cover the device ID at index 6 and the four version bytes at 10 to 13 that
            // AllocateDeviceInfo reads.
            if (length >= ID_REPLY_LENGTH
                && data[startIndex + INDEX_UNIV_SUB_ID_1] == (byte)UnivSysExSubID_t.UNIV_SYS_EX_SUB_ID_ID_GENERAL_INFO
                && data[startIndex + INDEX_UNIV_SUB_ID_2] == (byte)UnivSysExSubID_t.UNIV_SYS_EX_SUB_ID_ID_REPLY)
            {
                status = ZMIDIReturn_t.ZMIDIReturnComplete;
                return UnivSysExSubID_t.UNIV_SYS_EX_SUB_ID_ID_REPLY;
            }

            status = ZMIDIReturn_t.ZMIDIReturnError;
            return UnivSysExSubID_t.UNIV_SYS_EX_UNKNOWN;
        }

        /// <summary>
        /// エディットバッファダンプのユニット数（先頭から5,6バイト目）
        /// </summary>
        public ushort GetNumberOfReceivedEditBufferUnit(byte[] data, ushort startIndex)
        {
            // The count is the 14-bit value in bytes 5 and 6: 01 05 gives 1*128 + 5 = 133 units.
            return Decode14Bit(data, startIndex + INDEX_PAYLOAD);
        }

        /// <summary>
        /// payload: the units, from the byte after the unit count through F7. Units the payload
        /// does not hold in full are not read.
        /// </summary>
        public EditBuffer_t AllocateEditBuffer(byte[] payload, ushort numberOfUnits)
        {
            // payload includes the trailing F7, so three full units take 16 bytes and 16/5 = 3. If
            // the count claims 3 but only 12 bytes arrive, 12/5 = 2 units are read and
            // numberOfBuffer says 2.
            int count = Math.Min(numberOfUnits, payload.Length / UNIT_SIZE);

            EditBuffer_t editBuffer = new EditBuffer_t();
            editBuffer.editBufferUnit = AllocateEditBufferUnit(payload, count);
            editBuffer.numberOfBuffer = (ushort)count;

            return editBuffer;
        }

        /// <summary>
        /// グローバルセッティングダンプの値の数（F0から機能コードまでの5バイトとF7を除き、1つ2バイト）
        /// </summary>
        public ushort GetNumberOfReceivedGlobalSetting(ushort length)
        {
            // length counts F0 through F7: 12 bytes give (12 - 6) / 2 = 3 values, and an odd
            // leftover byte is dropped by the integer division.
            return (ushort)((length - GLOBAL_SETTING_MIN_LENGTH) / 2);
        }

        /// <summary>
        /// payload: the values, from the byte after the function code through F7.
        /// </summary>
        public GlobalSetting_t AllocateGlobalSetting(byte[] payload, ushort numberOfValues)
        {
            GlobalSetting_t globalSetting = new GlobalSetting_t();
            globalSetting.numberOfLvMtrVal = numberOfValues;
            globalSetting.lvMtrVal = new ushort[numberOfValues];

            // payload is not bounds-checked here. A count from GetNumberOfReceivedGlobalSetting on
            // the same message fits, since its 2n bytes never exceed length - 6 and so end before
            // F7.
            for (int i = 0; i < numberOfValues; i++)
            {
                globalSetting.lvMtrVal[i] = Decode14Bit(payload, i * 2);
            }

            return globalSetting;
        }

        /// <summary>
        /// Reads count units from the start of payload.
        /// </summary>
        public EditBufferUnit_t[] AllocateEditBufferUnit(byte[] payload, int count)
        {
            EditBufferUnit_t[] units = new EditBufferUnit_t[count];

            for (int i = 0; i < count; i++)
            {
                // Unit i starts at i*5, so unit 2 has its section at byte 10 and its value in
                // bytes 13 and 14. count is not checked against payload; AllocateEditBuffer passes
                // one that fits.
                int offset = i * UNIT_SIZE;
                units[i].section = payload[offset];
                units[i].channel = payload[offset + 1];
                units[i].paramNumber = payload[offset + 2];
                units[i].paramValue = Decode14Bit(payload, offset + 3);
            }

            return units;
        }

        /// <summary>
        /// Identity reply: F0 7E 00 06 02 52 (device ID) 00 00 00 (4 ASCII version characters) F7.
        /// </summary>
        public DeviceInfo_t AllocateDeviceInfo(byte[] data, ushort startIndex, ushort length)
        {
            DeviceInfo_t deviceInfo = new DeviceInfo_t();
            // Only fixed offsets are read, all within the 15 bytes that AnalyzeUniversalSysExSubID
            // requires.
            deviceInfo.deviceID = data[startIndex + INDEX_ID_REPLY_DEVICE_ID];
            deviceInfo.versionStr = Encoding.ASCII.GetString(data, startIndex + INDEX_ID_REPLY_VERSION, VERSION_SIZE);
            // The invariant culture makes '.' the decimal point whatever the user's locale. If the
            // four characters don't parse, TryParse leaves version at 0 while versionStr still
            // holds the text.
            float.TryParse(deviceInfo.versionStr, NumberStyles.Float, CultureInfo.InvariantCulture, out deviceInfo.version);

            return deviceInfo;
        }

        #endregion

        #region 作成

        /// <summary>
        /// F0 7E 7F (subId1) (subId2) F7
        /// </summary>
        public MIDIPacket_t AllocateUniversalSysExMessage(UnivSysExSubID_t subId1, UnivSysExSubID_t subId2)
        {
            // 7F is the universal all-call device ID, so the request addresses every device rather
            // than this handler's device ID.
            return CreatePacket(new byte[] { SysExConst.SYS_EX_STATUS, SysExConst.UNIV_SYS_EX_HEADER, 0x7F, (byte)subId1, (byte)subId2, SysExConst.EOX });
        }

        public MIDIPacket_t AllocateEditBufferDumpRequestMessage()
        {
            // An empty payload gives the shortest vendor message: 6 bytes of header, function code
            // and F7.
            return CreateMessage(FunctionCode_t.FUNC_CODE_EDIT_BUF_DUMP_REQ, new byte[0]);
        }

        public MIDIPacket_t AllocateParameterChangeMessage(byte section, byte channel, byte param, ushort value)
        {
            // One unit makes an 11-byte message, matching PARAM_CHANGE_LENGTH; for example, value
            // 300 goes out as 02 2C.
            byte[] payload = new byte[UNIT_SIZE];
            WriteUnit(payload, 0, section, channel, param, value);

            return CreateMessage(FunctionCode_t.FUNC_CODE_PARAM_CHANGE, payload);
        }

        public MIDIPacket_t AllocateEditBufferMessage(EditBuffer_t editBuffer)
        {
            int count = editBuffer.numberOfBuffer;
            // Two bytes of unit count come before the units, so 3 units give a 17-byte payload and
            // a 23-byte message.
            byte[] payload = new byte[2 + count * UNIT_SIZE];
            Encode14Bit(payload, 0, (ushort)count);

            for (int i = 0; i < count; i++)
            {
                // editBufferUnit must hold at least numberOfBuffer entries; any beyond that count
                // are not sent.
                EditBufferUnit_t unit = editBuffer.editBufferUnit[i];
                WriteUnit(payload, 2 + i * UNIT_SIZE, unit.section, unit.channel, unit.paramNumber, unit.paramValue);
            }

            return CreateMessage(FunctionCode_t.FUNC_CODE_EDIT_BUF_DUMP, payload);
        }

        /// <summary>
        /// The same message as AllocateEditBufferMessage, from parallel arrays.
        /// </summary>
        public MIDIPacket_t AllocateEditBufferDumpMessage(byte[] sections, byte[] channels, byte[] paramNums, ushort[] values)
        {
            EditBuffer_t editBuffer = CreateEditBuffer();

            // sections.Length sets the unit count. The other three arrays must be at least as
            // long, and their extra entries are ignored.
            for (int i = 0; i < sections.Length; i++)
            {
                EditBufferUnit_t unit = new EditBufferUnit_t();
                unit.section = sections[i];
                unit.channel = channels[i];
                unit.paramNumber = paramNums[i];
                unit.paramValue = values[i];
                AppendEditBufferUnit(ref editBuffer, unit);
            }

            return AllocateEditBufferMessage(editBuffer);
        }

        public EditBuffer_t CreateEditBuffer()
        {
            EditBuffer_t editBuffer = new EditBuffer_t();
            editBuffer.numberOfBuffer = 0;
            // An empty array with a count of 0 keeps numberOfBuffer equal to the array length,
            // which AppendEditBufferUnit relies on.
            editBuffer.editBufferUnit = new EditBufferUnit_t[0];

            return editBuffer;
        }

        public EditBufferUnit_t CreateEditBufferUnit(Camel.MIDI.Section section, int channel, byte param, ushort value)
        {
            EditBufferUnit_t unit = new EditBufferUnit_t();
            unit.section = (byte)section;
            unit.channel = (byte)channel;
            unit.paramNumber = param;
            unit.paramValue = value;

            return unit;
        }

        public void AppendEditBufferUnit(ref EditBuffer_t editBuffer, EditBufferUnit_t unit)
        {
            // The array grows to numberOfBuffer + 1 and the unit goes into the new last slot, so
            // the count must equal the array length on entry. Through ref the caller's buffer gets
            // both the new array and the new count, and each call copies the whole array.
            Array.Resize(ref editBuffer.editBufferUnit, editBuffer.numberOfBuffer + 1);
            editBuffer.editBufferUnit[editBuffer.numberOfBuffer] = unit;
            editBuffer.numberOfBuffer++;
        }

        #endregion

        #region 内部処理

        /// <summary>
        /// F0 52 00 (device ID) (function code) (payload) F7
        /// </summary>
        private MIDIPacket_t CreateMessage(FunctionCode_t functionCode, byte[] payload)
        {
            // The 5 header bytes, the payload and F7: a 5-byte payload gives 11 bytes.
            byte[] data = new byte[INDEX_PAYLOAD + payload.Length + 1];
            data[0] = SysExConst.SYS_EX_STATUS;
            data[INDEX_MANUFACTURE_ID] = SysExConst.MANUFACTURE_ID;
            data[2] = 0x00;
            data[INDEX_DEVICE_ID] = _deviceID;
            data[INDEX_FUNCTION_CODE] = (byte)functionCode;
            Array.Copy(payload, 0, data, INDEX_PAYLOAD, payload.Length);
            data[data.Length - 1] = SysExConst.EOX;

            return CreatePacket(data);
        }

        private static MIDIPacket_t CreatePacket(byte[] data)
        {
            MIDIPacket_t packet = new MIDIPacket_t();
            packet.data = data;
            packet.length = (ushort)data.Length;

            return packet;
        }

        private static void WriteUnit(byte[] buffer, int offset, byte section, byte channel, byte param, ushort value)
        {
            buffer[offset] = section;
            buffer[offset + 1] = channel;
            buffer[offset + 2] = param;
            Encode14Bit(buffer, offset + 3, value);
        }

        // 14bitの値を7bitずつ2バイトに分ける（上位が先）
        private static void Encode14Bit(byte[] buffer, int offset, ushort value)
        {
            // Bits above 13 are lost, so 16384 is written as 00 00. Both bytes stay at or below
            // 7F, keeping the high bit clear as MIDI data bytes require. Example: 300 becomes
            // 300>>7 = 02 and 300&0x7F = 2C.
            buffer[offset] = (byte)((value >> 7) & 0x7F);
            buffer[offset + 1] = (byte)(value & 0x7F);
        }

        private static ushort Decode14Bit(byte[] buffer, int offset)
        {
            // The high bit of each byte is ignored: 02 2C gives 2*128 + 44 = 300, and the largest
            // result is 16383.
            return (ushort)(((buffer[offset] & 0x7F) << 7) | (buffer[offset + 1] & 0x7F));
        }

        #endregion
    }
}
