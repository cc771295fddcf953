using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace CyvaVik.MIDIIn
{
    /// <summary>
    /// MIDI入力ポート（winmm）のハンドル。SysExの受信バッファを管理し、受信データを渡す。
    /// </summary>
    public class MIDIInputPortHandle
    {
        #region winmm.dll

        private delegate void MidiInProc(HMIDIIN hmi, MidiInMessage wMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2);

        [DllImport("winmm.dll")]
        private static extern uint midiInGetNumDevs();

        [DllImport("winmm.dll")]
        private static extern MMResult midiInGetDevCapsA(UIntPtr uDeviceID, ref MidiInCapsA pmic, uint cbmic);

        [DllImport("winmm.dll")]
        private static extern MMResult midiInOpen(ref HMIDIIN phmi, uint uDeviceID, MidiInProc dwCallback, IntPtr dwInstance, MidiCallBackFlag fdwOpen);

        [DllImport("winmm.dll")]
        private static extern MMResult midiInClose(HMIDIIN hmi);

        [DllImport("winmm.dll")]
        private static extern MMResult midiInStart(HMIDIIN hmi);

        [DllImport("winmm.dll")]
        private static extern MMResult midiInStop(HMIDIIN hmi);

        [DllImport("winmm.dll")]
        private static extern MMResult midiInReset(HMIDIIN hmi);

        [DllImport("winmm.dll")]
        private static extern MMResult midiInPrepareHeader(HMIDIIN hmi, IntPtr pmh, uint cbmh);

        [DllImport("winmm.dll")]
        private static extern MMResult midiInUnprepareHeader(HMIDIIN hmi, IntPtr pmh, uint cbmh);

        [DllImport("winmm.dll")]
        private static extern MMResult midiInAddBuffer(HMIDIIN hmi, IntPtr pmh, uint cbmh);

        #endregion

        /// <summary>
        /// 受信したSysExバッファを受け取る。lpDataは呼び出しの間だけ有効。
        /// </summary>
        public delegate void MIDIReceiveDelegate(MidiHdr header);

        public MIDIReceiveDelegate MIDIRcvDelegate;

        // 受信バッファの数とサイズ
        private const int BUFFER_NUM = 4;
        private const int BUFFER_SIZE = 4096;

        private static readonly uint HeaderSize = (uint)Marshal.SizeOf(typeof(MidiHdr));

        private HMIDIIN _handle;
        private bool _isOpen;
        private int _portNum;

        // Kept in a field so the delegate handed to winmm is not collected while the port is open.
        private MidiInProc _callback;

        private object _lock;
        // Headers lent to the driver (each points at its own data buffer).
        private List<IntPtr> _buffers;
        // Filled headers waiting to be handed on, in the order the driver returned them.
        private ConcurrentQueue<IntPtr> _filledBuffers;
        private int _isDraining;

        public MIDIInputPortHandle()
        {
            _callback = MidiInCallback;
            _lock = new object();
            _buffers = new List<IntPtr>();
            _filledBuffers = new ConcurrentQueue<IntPtr>();
        }

        #region ポート情報

        public static uint GetMIDIInPortNum()
        {
            return midiInGetNumDevs();
        }

        public static MidiInCapsA GetMIDIInPortInformation(int portNum)
        {
            MidiInCapsA caps = new MidiInCapsA();
            midiInGetDevCapsA((UIntPtr)(uint)portNum, ref caps, (uint)Marshal.SizeOf(typeof(MidiInCapsA)));
            return caps;
        }

        #endregion

        #region 接続

        /// <summary>
        /// Opens the port, queues BUFFER_NUM SysEx buffers and starts input.
        /// </summary>
        public ZMIDIReturn_t OpenMIDIInPort(int portNum)
        {
            lock (_lock)
            {
                HMIDIIN handle = new HMIDIIN();
                if (midiInOpen(ref handle, (uint)portNum, _callback, IntPtr.Zero, MidiCallBackFlag.CALLBACK_FUNCTION) != MMResult.MMSYSERR_NOERROR)
                {
                    return ZMIDIReturn_t.ZMIDIReturnError;
                }

                _handle = handle;
                _portNum = portNum;
                _isOpen = true;

                for (int i = 0; i < BUFFER_NUM; i++)
                {
                    MidiHdr header = new MidiHdr();
                    header.lpData = Marshal.AllocHGlobal(BUFFER_SIZE);
                    header.dwBufferLength = BUFFER_SIZE;
                    header.dwReserved = new IntPtr[8];
                    IntPtr pHeader = Marshal.AllocHGlobal((int)HeaderSize);
                    Marshal.StructureToPtr(header, pHeader, false);
                    _buffers.Add(pHeader);

                    if (midiInPrepareHeader(_handle, pHeader, HeaderSize) != MMResult.MMSYSERR_NOERROR
                        || midiInAddBuffer(_handle, pHeader, HeaderSize) != MMResult.MMSYSERR_NOERROR)
                    {
                        ClosePortLocked();
                        return ZMIDIReturn_t.ZMIDIReturnError;
                    }
                }

                if (midiInStart(_handle) != MMResult.MMSYSERR_NOERROR)
                {
                    ClosePortLocked();
                    return ZMIDIReturn_t.ZMIDIReturnError;
                }
            }

            return ZMIDIReturn_t.ZMIDIReturnComplete;
        }

        public bool IsConnectingInputPort(int portNum)
        {
            return _isOpen && _portNum == portNum;
        }

        public bool IsConnecting()
        {
            return _isOpen;
        }

        /// <summary>
        /// Stops input, takes the buffers back from the driver, frees them and closes the port.
        /// </summary>
        public void ClosePort()
        {
            lock (_lock)
            {
                if (_isOpen)
                {
                    ClosePortLocked();
                }
            }
        }

        private void ClosePortLocked()
        {
            midiInStop(_handle);
            midiInReset(_handle);

            foreach (IntPtr pHeader in _buffers)
            {
                midiInUnprepareHeader(_handle, pHeader, HeaderSize);
                MidiHdr header = (MidiHdr)Marshal.PtrToStructure(pHeader, typeof(MidiHdr));
                Marshal.FreeHGlobal(header.lpData);
                Marshal.FreeHGlobal(pHeader);
            }
            _buffers.Clear();

            midiInClose(_handle);
            _isOpen = false;
        }

        #endregion

        #region 受信処理

        /// <summary>
        /// winmm's callback. Windows allows no winmm call from inside it, so the filled buffer is
        /// queued and handed on from a pool thread, one buffer at a time and in order.
        /// </summary>
        private void MidiInCallback(HMIDIIN hmi, MidiInMessage wMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2)
        {
            if (wMsg == MidiInMessage.MIM_LONGDATA)
            {
                _filledBuffers.Enqueue(dwParam1);

                if (Interlocked.CompareExchange(ref _isDraining, 1, 0) == 0)
                {
                    ThreadPool.QueueUserWorkItem((state) => DrainFilledBuffers());
                }
            }
        }

        private void DrainFilledBuffers()
        {
            while (true)
            {
                IntPtr pHeader;
                while (_filledBuffers.TryDequeue(out pHeader))
                {
                    ReceiveBuffer(pHeader);
                }

                Interlocked.Exchange(ref _isDraining, 0);

                // A buffer queued after the loop ended, but before the flag was cleared, is taken
                // here, unless the callback has started another drain for it.
                if (_filledBuffers.IsEmpty || Interlocked.CompareExchange(ref _isDraining, 1, 0) != 0)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Hands one filled buffer to MIDIRcvDelegate and gives it back to the driver.
        /// </summary>
        private void ReceiveBuffer(IntPtr pHeader)
        {
            lock (_lock)
            {
                // Buffers returned by midiInReset in ClosePort are already freed.
                if (!_isOpen || !_buffers.Contains(pHeader))
                {
                    return;
                }

                MidiHdr header = (MidiHdr)Marshal.PtrToStructure(pHeader, typeof(MidiHdr));
                // A stale entry from before a reopen may name a new buffer the driver still holds.
                if ((header.dwFlags & MidiHdrFlag.INQUEUE) != 0)
                {
                    return;
                }

                if (header.dwBytesRecorded > 0 && MIDIRcvDelegate != null)
                {
                    MIDIRcvDelegate(header);
                }

                midiInAddBuffer(_handle, pHeader, HeaderSize);
            }
        }

        #endregion
    }
}
