// SCRATCH: throwaway stubs so the tree compiles while the MIDI layer is written. Delete when replaced.
using System;
namespace CyvaVik
{
    public enum ZMIDIReturn_t { ZMIDIReturnComplete, ZMIDIReturnError, ZMIDIReturnWrongEndpointType }
    public enum ZMIDICancelState_t { ZMIDICancelStateNoConnect, ZMIDICancelStateFailed, ZMIDICancelStateSuccess }
    public struct MidiOutCapsA { public string szPname; }
    public struct MidiInCapsA { public string szPname; }
    public class ConnectBeginEventArgs : EventArgs { }
    public class ConnectCompleteEventArgs : EventArgs { public ConnectCompleteEventArgs(ConnectEventStatus s) { Status = s; } public ConnectEventStatus Status { get; } }
    public class ConnectionChangedEventArgs : EventArgs { public ConnectionChangedEventArgs(bool s) { } }
}
namespace CyvaVik.MIDIOut
{
    public class MIDIOutputPortHandle
    {
        public delegate void MIDICompletionDelegate();
        public static uint GetMIDIOutPortNum() => 0;
        public static MidiOutCapsA GetMIDIOutPortInformation(int n) => default;
        public ZMIDIReturn_t OpenMIDIOutPort(int n) => default;
        public bool IsConnectingOutputPort(int n) => false;
        public bool IsConnecting() => false;
        public void ForcedReceiveStop() { }
        public void ClosePort() { }
        public void CancelReceiveWait() { }
        public void Signal() { }
        public ZMIDIReturn_t SendSyncSysexMessage(byte[] d, int a, int b, int c) => default;
        public ZMIDIReturn_t SendAsyncSysexMessage(byte[] d, int t, MIDICompletionDelegate c) => default;
    }
}
namespace CyvaVik.MIDIIn
{
    public class MIDIInputPortHandle
    {
        public Action<MidiHdr> MIDIRcvDelegate;
        public static uint GetMIDIInPortNum() => 0;
        public static MidiInCapsA GetMIDIInPortInformation(int n) => default;
        public ZMIDIReturn_t OpenMIDIInPort(int n) => default;
        public bool IsConnectingInputPort(int n) => false;
        public bool IsConnecting() => false;
        public void ClosePort() { }
    }
}
namespace CyvaVik.MIDIMessageHandler
{
    public static class MIDIMessageHandlerFactory { public static MIDIMessageHandler_Windows CreateHandler(byte id) => new MIDIMessageHandler_Windows(); }
    public class MIDIMessageHandler_Windows
    {
        public SysExType_t AnalyzeSysExType(byte[] d, ushort s, ushort l, ref ZMIDIReturn_t st) => default;
        public FunctionCode_t AnalyzeSysExFunctionCode(byte[] d, ushort s, ushort l, ref ZMIDIReturn_t st) => default;
        public UnivSysExSubID_t AnalyzeUniversalSysExSubID(byte[] d, ushort s, ushort l, ref ZMIDIReturn_t st) => default;
        public ushort GetNumberOfReceivedEditBufferUnit(byte[] d, ushort s) => 0;
        public EditBuffer_t AllocateEditBuffer(byte[] p, ushort n) => default;
        public ushort GetNumberOfReceivedGlobalSetting(ushort l) => 0;
        public GlobalSetting_t AllocateGlobalSetting(byte[] p, ushort n) => default;
        public EditBufferUnit_t[] AllocateEditBufferUnit(byte[] p, int c) => null;
        public DeviceInfo_t AllocateDeviceInfo(byte[] d, ushort s, ushort l) => default;
        public MIDIPacket_t AllocateUniversalSysExMessage(UnivSysExSubID_t a, UnivSysExSubID_t b) => default;
        public MIDIPacket_t AllocateEditBufferDumpRequestMessage() => default;
        public MIDIPacket_t AllocateParameterChangeMessage(byte s, byte c, byte p, ushort v) => default;
        public MIDIPacket_t AllocateEditBufferMessage(EditBuffer_t e) => default;
        public MIDIPacket_t AllocateEditBufferDumpMessage(byte[] s, byte[] c, byte[] p, ushort[] v) => default;
        public EditBuffer_t CreateEditBuffer() => default;
        public EditBufferUnit_t CreateEditBufferUnit(Camel.MIDI.Section s, int c, byte p, ushort v) => default;
        public void AppendEditBufferUnit(ref EditBuffer_t e, EditBufferUnit_t u) { }
    }
}
namespace Camel.DeviceConnect
{
    public static class LvZeroDongle { public static int CheckDeviceExisted(bool[] e) => 0; }
}
