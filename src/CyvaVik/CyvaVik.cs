/*
 * Shared declarations for the MIDI layer. There are state and result enums for SysEx exchanges,
 * connecting and sending. There are Win32 multimedia (winmm) interop enums and structs for MIDI
 * headers and device capabilities. There are data structs for edit-buffer changes, level-meter
 * fetches, ports and packets. There are delegates and EventArgs for connect begin, connect
 * complete and connection change. Apart from the two EventArgs constructors, nothing here has
 * behaviour. The interop values and layouts mirror the Windows multimedia API names they carry, so
 * renumbering members or reordering fields would break marshalling or code comparisons.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Camel.MIDI;

namespace CyvaVik
{
    #region enum定義
    /// <summary>
    /// システムエクスクルーシブ処理の状態
    /// </summary>
    public enum CommunicationState
    {
        /// <summary>
        /// Idle is the first member, so it has value 0 and is the value an unassigned field of this
        /// type starts with.
        /// </summary>
        CommStateIdle,
        CommStateIDRequest,
        CommStateEditBufferDumpRequest,
        CommStateFactoryResetRequest,
    }

    /// <summary>
    /// 接続処理の結果
    /// </summary>
    public enum ConnectEventStatus
    {
        /// <summary>
        /// Success is 0, so default(ConnectEventStatus) reads as Success, not Failed.
        /// </summary>
        Success = 0,
        Failed = 1,
    }

    /// <summary>
    /// Result of a MIDI port operation or send. Timeout means no reply came within the time a
    /// synchronous send waits for one.
    /// </summary>
    public enum ZMIDIReturn_t
    {
        /// <summary>
        /// Only the first member is numbered, so the others take 1, 2 and 3 in declaration order;
        /// inserting a member shifts the later values.
        /// </summary>
        ZMIDIReturnComplete = 0,
        ZMIDIReturnError,
        ZMIDIReturnWrongEndpointType,
        ZMIDIReturnTimeout,
    }

    /// <summary>
    /// 送信キャンセルの結果
    /// </summary>
    public enum ZMIDICancelState_t
    {
        /// <summary>
        /// NoConnect is 0 and is therefore the default value of this type.
        /// </summary>
        ZMIDICancelStateNoConnect,
        ZMIDICancelStateFailed,
        ZMIDICancelStateSuccess,
    }

    // Win32-API定義
    public enum MMResult : uint
    {
        /// <summary>
        /// Several names share a value (BASE and NOERROR are both 0, each LASTERROR repeats the
        /// previous code), so Enum.ToString on such a value may return either alias.
        /// </summary>
        MMSYSERR_BASE = 0,
        MMSYSERR_NOERROR = 0,
        MMSYSERR_ERROR = 1,
        MMSYSERR_BADDEVICEID = 2,
        MMSYSERR_NOTENABLED = 3,
        MMSYSERR_ALLOCATED = 4,
        MMSYSERR_INVALHANDLE = 5,
        MMSYSERR_NODRIVER = 6,
        MMSYSERR_NOMEM = 7,
        MMSYSERR_NOTSUPPORTED = 8,
        MMSYSERR_BADERRNUM = 9,
        MMSYSERR_INVALFLAG = 10,
        MMSYSERR_INVALPARAM = 11,
        MMSYSERR_HANDLEBUSY = 12,
        MMSYSERR_INVALIDALIAS = 13,
        MMSYSERR_BADDB = 14,
        MMSYSERR_KEYNOTFOUND = 15,
        MMSYSERR_READERROR = 16,
        MMSYSERR_WRITEERROR = 17,
        MMSYSERR_DELETEERROR = 18,
        MMSYSERR_VALNOTFOUND = 19,
        MMSYSERR_NODRIVERCB = 20,
        MMSYSERR_MOREDATA = 21,
        MMSYSERR_LASTERROR = 21,
        /// <summary>
        /// MIDI-specific error codes start at 64, separate from the general system errors in 0 to
        /// 21.
        /// </summary>
        MIDIERR_BASE = 64,
        MIDIERR_UNPREPARED = 64,
        MIDIERR_STILLPLAYING = 65,
        MIDIERR_NOMAP = 66,
        MIDIERR_NOTREADY = 67,
        MIDIERR_NODEVICE = 68,
        MIDIERR_INVALIDSETUP = 69,
        MIDIERR_BADOPENMODE = 70,
        MIDIERR_DONT_CONTINUE = 71,
        MIDIERR_LASTERROR = 71,
    }

    /// <summary>
    /// TASK and THREAD are the same bits, and TYPEMASK 0x70000 covers every callback kind, so
    /// masking a flags word with it isolates which kind was chosen.
    /// </summary>
    public enum MidiCallBackFlag : uint
    {
        CALLBACK_NULL = 0x00000,
        CALLBACK_WINDOW = 0x10000,
        CALLBACK_TASK = 0x20000,
        CALLBACK_THREAD = 0x20000,
        CALLBACK_FUNCTION = 0x30000,
        CALLBACK_EVENT = 0x50000,
        CALLBACK_TYPEMASK = 0x70000,
    }

    /// <summary>
    /// Each value is a single bit, so states combine, for example DONE | PREPARED = 3.
    /// </summary>
    [Flags]
    public enum MidiHdrFlag : int
    {
        NONE = 0,
        DONE = 1,
        PREPARED = 2,
        INQUEUE = 4,
    }

    /// <summary>
    /// Input message codes; MIM_MOREDATA (0x3CC) is not contiguous with the 0x3C1 to 0x3C6 run.
    /// </summary>
    public enum MidiInMessage : uint
    {
        MIM_OPEN = 0x3C1,
        MIM_CLOSE = 0x3C2,
        MIM_DATA = 0x3C3,
        MIM_LONGDATA = 0x3C4,
        MIM_ERROR = 0x3C5,
        MIM_LONGERROR = 0x3C6,
        MIM_MOREDATA = 0x3CC,
    }

    public enum MidiOutMessage : uint
    {
        MOM_OPEN = 0x3C7,
        MOM_CLOSE = 0x3C8,
        MOM_DONE = 0x3C9,
    }

    /// <summary>
    /// The enum is backed by ushort so that, used as wTechnology in MidiOutCapsA, it marshals as a
    /// 16-bit field.
    /// </summary>
    public enum MidiModuleType : ushort
    {
        Hardware = 1,
        Synthesizer = 2,
        SquareSynth = 3,
        FMSynth = 4,
        MidiMapper = 5,
        Wavetable = 6,
        SoftwareSynth = 7,
    }

    [Flags]
    public enum MidiPortCapability : uint
    {
        Volume = 1,
        LRVolume = 2,
        Cache = 4,
        Stream = 8,
    }
    #endregion
    #region struct定義
    /// <summary>
    /// エディットバッファデータ変更結果
    /// </summary>
    public struct EditBufferUnit_t
    {
        /// <summary>
        /// 変更されたセクション識別子
        /// </summary>
        public byte section;

        /// <summary>
        /// 変更されたチャンネル
        /// </summary>
        public byte channel;

        /// <summary>
        /// 変更されたパラメータNO.
        /// </summary>
        public byte paramNumber;

        /// <summary>
        /// 変更されたパラメータの値
        /// </summary>
        public ushort paramValue;
    }

    /// <summary>
    /// エディットバッファ変更 -> イベント用データ
    /// </summary>
    public struct EditBuffer_t
    {
        public ushort numberOfBuffer;

        public EditBufferUnit_t[] editBufferUnit;
    }

    /// <summary>
    /// グローバルセッティングダンプ結果
    /// </summary>
    public struct GlobalSetting_t
    {
        /// <summary>
        /// Fetchするnum
        /// </summary>
        public ushort numberOfLvMtrVal;

        /// <summary>
        /// Fetch結果
        /// </summary>
        public ushort[] lvMtrVal;
    }

    // Win32-API定義
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MidiHdr
    {
        /// <summary>
        /// Pack = 1 lays the fields out with no padding between them; the IntPtr fields are 4 or 8
        /// bytes depending on process bitness.
        /// </summary>
        public IntPtr lpData;
        public Int32 dwBufferLength;
        public Int32 dwBytesRecorded;
        public IntPtr dwUser;
        public MidiHdrFlag dwFlags;
        public IntPtr lpNext;
        public IntPtr reserved;
        public Int32 dwOffset;
        /// <summary>
        /// ByValArray with SizeConst 8 marshals this as an inline block of 8 pointers, so the
        /// managed array must hold exactly 8 elements when the struct is marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public IntPtr[] dwReserved;
    }

    /// <summary>
    /// Native MIDIOUTCAPSA, filled by midiOutGetDevCapsA.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MidiOutCapsA
    {
        public UInt16 wMid;
        public UInt16 wPid;
        public UInt32 vDriverVersion;
        /// <summary>
        /// ByValTStr with SizeConst MaxPNameLen is an inline 32-character ANSI buffer that includes
        /// the terminator, so device names longer than 31 characters come back cut short.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MidiPortConst.MaxPNameLen)]
        public string szPname;
        public MidiModuleType wTechnology;
        public UInt16 wVoices;
        public UInt16 wNotes;
        public UInt16 wChannelMask;
        public MidiPortCapability dwSupport;
    }

    /// <summary>
    /// Native MIDIINCAPSA, filled by midiInGetDevCapsA.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MidiInCapsA
    {
        public UInt16 wMid;
        public UInt16 wPid;
        public UInt32 vDriverVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MidiPortConst.MaxPNameLen)]
        public string szPname;
        /// <summary>
        /// Unlike the output caps, the input dwSupport is a plain UInt32 rather than
        /// MidiPortCapability.
        /// </summary>
        public UInt32 dwSupport;
    }

    /// <summary>
    /// MMSystem.hにシグネチャがないので、自分で再定義する
    /// </summary>
    public struct HMIDIIN
    {
        /// <summary>
        /// Handles are wrapped in single-field structs so that input and output handles cannot be
        /// swapped by accident at compile time.
        /// </summary>
        public int handle;
    }

    public struct HMIDIOUT
    {
        public int handle;
    }

    /// <summary>
    /// Pairs a device name with the indices of its input and output ports.
    /// </summary>
    public struct DevicePortInfo
    {
        public string Name;
        public int InputPortIndex;
        public int OutputPortIndex;
    }

    /// <summary>
    /// length travels next to data, so the number of valid bytes can be smaller than data.Length.
    /// </summary>
    public struct MIDIPacket_t
    {
        public byte[] data;
        public ushort length;
    }

    public struct DeviceInfo_t
    {
        public byte deviceID;
        public float version;
        public string versionStr;
    }
    #endregion
    #region 定数定義
    /// <summary>
    /// MIDIポート関連の定数定義
    /// </summary>
    public static class MidiPortConst
    {
        /// <summary>
        /// SizeConst for szPname in both caps structs; changing it changes their marshalled size.
        /// </summary>
        public const int MaxPNameLen = 32;
    }
    #endregion
    #region event定義
    public delegate void EnableDeviceMenuDelegate(object sender, bool isEnable);

    public delegate void ConnectBeginEventHandler(object sender, ConnectBeginEventArgs e);

    public delegate void ConnectCompleteEventHandler(object sender, ConnectCompleteEventArgs e);

    public delegate void ConnectionChangedEventHandler(object sender, ConnectionChangedEventArgs e);
    #endregion

    #region EventArgs定義
    public class ConnectBeginEventArgs : EventArgs
    {
    }

    public class ConnectCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Status has a private setter, so it is fixed once the args are constructed.
        /// </summary>
        public ConnectCompleteEventArgs(ConnectEventStatus status)
        {
            Status = status;
        }

        public ConnectEventStatus Status { get; private set; }
    }

    public class ConnectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// State is set only here; handlers receive a snapshot of the connection status.
        /// </summary>
        public ConnectionChangedEventArgs(bool state)
        {
            State = state;
        }

        /// <summary>
        /// True when a target device is connected.
        /// </summary>
        public bool State { get; private set; }
    }
    #endregion
}
