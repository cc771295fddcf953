using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace CyvaVik.MIDIOut
{
    /// <summary>
    /// MIDI出力ポート（winmm）のハンドル。SysExの送信と、その応答待ちを行う。
    /// </summary>
    public class MIDIOutputPortHandle
    {
        #region winmm.dll

        private delegate void MidiOutProc(HMIDIOUT hmo, MidiOutMessage wMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2);

        [DllImport("winmm.dll")]
        private static extern uint midiOutGetNumDevs();

        [DllImport("winmm.dll")]
        private static extern MMResult midiOutGetDevCapsA(UIntPtr uDeviceID, ref MidiOutCapsA pmoc, uint cbmoc);

        [DllImport("winmm.dll")]
        private static extern MMResult midiOutOpen(ref HMIDIOUT phmo, uint uDeviceID, MidiOutProc dwCallback, IntPtr dwInstance, MidiCallBackFlag fdwOpen);

        [DllImport("winmm.dll")]
        private static extern MMResult midiOutClose(HMIDIOUT hmo);

        [DllImport("winmm.dll")]
        private static extern MMResult midiOutReset(HMIDIOUT hmo);

        [DllImport("winmm.dll")]
        private static extern MMResult midiOutPrepareHeader(HMIDIOUT hmo, IntPtr pmh, uint cbmh);

        [DllImport("winmm.dll")]
        private static extern MMResult midiOutUnprepareHeader(HMIDIOUT hmo, IntPtr pmh, uint cbmh);

        [DllImport("winmm.dll")]
        private static extern MMResult midiOutLongMsg(HMIDIOUT hmo, IntPtr pmh, uint cbmh);

        #endregion

        /// <summary>
        /// 送信完了（ドライバがバッファを返した、またはタイムアウトした）時に呼ばれる。
        /// </summary>
        public delegate void MIDICompletionDelegate();

        /// <summary>
        /// One SysEx buffer lent to the driver: the header and the data are unmanaged memory, so
        /// they stay where they are until MOM_DONE (or ClosePort) gives them back.
        /// </summary>
        private class PendingSend
        {
            public IntPtr header;
            public IntPtr data;
            public MIDICompletionDelegate completion;
            public Timer timer;
        }

        private static readonly uint HeaderSize = (uint)Marshal.SizeOf(typeof(MidiHdr));

        private HMIDIOUT _handle;
        private bool _isOpen;
        private int _portNum;

        // Kept in a field so the delegate handed to winmm is not collected while the port is open.
        private MidiOutProc _callback;

        private object _lock;
        private Dictionary<IntPtr, PendingSend> _pendingSends;

        // 応答待ち（SendSyncSysexMessage）
        private AutoResetEvent _receiveEvent;
        private volatile bool _isReceiveWaitCanceled;

        public MIDIOutputPortHandle()
        {
            _callback = MidiOutCallback;
            _lock = new object();
            _pendingSends = new Dictionary<IntPtr, PendingSend>();
            _receiveEvent = new AutoResetEvent(false);
        }

        #region ポート情報

        public static uint GetMIDIOutPortNum()
        {
            return midiOutGetNumDevs();
        }

        public static MidiOutCapsA GetMIDIOutPortInformation(int portNum)
        {
            MidiOutCapsA caps = new MidiOutCapsA();
            midiOutGetDevCapsA((UIntPtr)(uint)portNum, ref caps, (uint)Marshal.SizeOf(typeof(MidiOutCapsA)));
            return caps;
        }

        #endregion

        #region 接続

        public ZMIDIReturn_t OpenMIDIOutPort(int portNum)
        {
            HMIDIOUT handle = new HMIDIOUT();
            if (midiOutOpen(ref handle, (uint)portNum, _callback, IntPtr.Zero, MidiCallBackFlag.CALLBACK_FUNCTION) != MMResult.MMSYSERR_NOERROR)
            {
                return ZMIDIReturn_t.ZMIDIReturnError;
            }

            _handle = handle;
            _portNum = portNum;
            _isOpen = true;

            return ZMIDIReturn_t.ZMIDIReturnComplete;
        }

        public bool IsConnectingOutputPort(int portNum)
        {
            return _isOpen && _portNum == portNum;
        }

        public bool IsConnecting()
        {
            return _isOpen;
        }

        /// <summary>
        /// Releases a blocked SendSyncSysexMessage and makes the driver hand back every buffer
        /// still queued, so each pending async send completes.
        /// </summary>
        public void ForcedReceiveStop()
        {
            CancelReceiveWait();

            lock (_lock)
            {
                if (_isOpen)
                {
                    midiOutReset(_handle);
                }
            }
        }

        /// <summary>
        /// Takes every buffer back from the driver, frees it, runs the completions not yet run, and
        /// closes the port.
        /// </summary>
        public void ClosePort()
        {
            List<PendingSend> closed = new List<PendingSend>();

            lock (_lock)
            {
                if (!_isOpen)
                {
                    return;
                }

                midiOutReset(_handle);

                foreach (PendingSend pending in _pendingSends.Values)
                {
                    midiOutUnprepareHeader(_handle, pending.header, HeaderSize);
                    FreeSend(pending);
                    closed.Add(pending);
                }
                _pendingSends.Clear();

                midiOutClose(_handle);
                _isOpen = false;
            }

            foreach (PendingSend pending in closed)
            {
                Complete(pending);
            }
        }

        #endregion

        #region 応答待ち

        /// <summary>
        /// 受信待ちを解除する（待っていた送信は失敗を返す）。
        /// </summary>
        public void CancelReceiveWait()
        {
            _isReceiveWaitCanceled = true;
            _receiveEvent.Set();
        }

        /// <summary>
        /// 期待していた応答を受信したことを知らせる。
        /// </summary>
        public void Signal()
        {
            _receiveEvent.Set();
        }

        #endregion

        #region 送信

        /// <summary>
        /// Sends data and blocks until Signal() reports the reply. When no reply comes within
        /// timeout milliseconds, the message is sent again after retryInterval milliseconds, up to
        /// retryCount sends in all. Returns Timeout when none is answered, and Error when the send
        /// fails or CancelReceiveWait() ends the wait.
        /// </summary>
        public ZMIDIReturn_t SendSyncSysexMessage(byte[] data, int retryCount, int timeout, int retryInterval)
        {
            bool isReceived = false;
            _isReceiveWaitCanceled = false;

            for (int i = 0; i < retryCount; i++)
            {
                if (i > 0)
                {
                    Thread.Sleep(retryInterval);
                }

                if (_isReceiveWaitCanceled)
                {
                    break;
                }

                _receiveEvent.Reset();

                ZMIDIReturn_t ret = SendAsyncSysexMessage(data, timeout, null);
                if (ret != ZMIDIReturn_t.ZMIDIReturnComplete)
                {
                    return ret;
                }

                if (_receiveEvent.WaitOne(timeout))
                {
                    isReceived = true;
                    break;
                }
            }

            if (_isReceiveWaitCanceled)
            {
                return ZMIDIReturn_t.ZMIDIReturnError;
            }

            return isReceived ? ZMIDIReturn_t.ZMIDIReturnComplete : ZMIDIReturn_t.ZMIDIReturnTimeout;
        }

        /// <summary>
        /// Hands data to the driver and returns at once. When Complete is returned, completion is
        /// called exactly once, from another thread: when the driver gives the buffer back
        /// (MOM_DONE), or when timeout milliseconds pass first. It is never called otherwise.
        /// </summary>
        public ZMIDIReturn_t SendAsyncSysexMessage(byte[] data, int timeout, MIDICompletionDelegate completion)
        {
            PendingSend pending = new PendingSend();
            pending.completion = completion;

            lock (_lock)
            {
                if (!_isOpen)
                {
                    return ZMIDIReturn_t.ZMIDIReturnError;
                }

                pending.data = Marshal.AllocHGlobal(data.Length);
                Marshal.Copy(data, 0, pending.data, data.Length);

                MidiHdr header = new MidiHdr();
                header.lpData = pending.data;
                header.dwBufferLength = data.Length;
                header.dwBytesRecorded = data.Length;
                header.dwReserved = new IntPtr[8];
                pending.header = Marshal.AllocHGlobal((int)HeaderSize);
                Marshal.StructureToPtr(header, pending.header, false);

                if (midiOutPrepareHeader(_handle, pending.header, HeaderSize) != MMResult.MMSYSERR_NOERROR)
                {
                    FreeSend(pending);
                    return ZMIDIReturn_t.ZMIDIReturnError;
                }

                // Registered before the send: MOM_DONE may come back before midiOutLongMsg returns.
                _pendingSends.Add(pending.header, pending);

                if (midiOutLongMsg(_handle, pending.header, HeaderSize) != MMResult.MMSYSERR_NOERROR)
                {
                    _pendingSends.Remove(pending.header);
                    midiOutUnprepareHeader(_handle, pending.header, HeaderSize);
                    FreeSend(pending);
                    return ZMIDIReturn_t.ZMIDIReturnError;
                }

                // Should the driver keep the buffer, the caller is still told after timeout; the
                // buffer itself is freed when MOM_DONE or ClosePort gives it back.
                pending.timer = new Timer((state) => Complete(pending), null, timeout, Timeout.Infinite);
            }

            return ZMIDIReturn_t.ZMIDIReturnComplete;
        }

        #endregion

        #region 内部処理

        /// <summary>
        /// winmm's callback. Windows allows no winmm call from inside it, so the finished buffer is
        /// released on a pool thread.
        /// </summary>
        private void MidiOutCallback(HMIDIOUT hmo, MidiOutMessage wMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2)
        {
            if (wMsg == MidiOutMessage.MOM_DONE)
            {
                ThreadPool.QueueUserWorkItem((state) => FinishSend(dwParam1));
            }
        }

        private void FinishSend(IntPtr header)
        {
            PendingSend pending;

            lock (_lock)
            {
                // A buffer ClosePort has already taken back is not known any more.
                // A stale entry from before a reopen may name a new send the driver still holds.
                if (!_pendingSends.TryGetValue(header, out pending)
                    || (((MidiHdr)Marshal.PtrToStructure(header, typeof(MidiHdr))).dwFlags & MidiHdrFlag.INQUEUE) != 0)
                {
                    return;
                }
                _pendingSends.Remove(header);

                midiOutUnprepareHeader(_handle, pending.header, HeaderSize);
                FreeSend(pending);
            }

            Complete(pending);
        }

        /// <summary>
        /// Runs the completion of a send once, whichever of MOM_DONE, the timeout or ClosePort comes
        /// first.
        /// </summary>
        private static void Complete(PendingSend pending)
        {
            MIDICompletionDelegate completion = Interlocked.Exchange(ref pending.completion, null);
            Timer timer = Interlocked.Exchange(ref pending.timer, null);

            if (timer != null)
            {
                timer.Dispose();
            }

            if (completion != null)
            {
                completion();
            }
        }

        private static void FreeSend(PendingSend pending)
        {
            Marshal.FreeHGlobal(pending.header);
            Marshal.FreeHGlobal(pending.data);
        }

        #endregion
    }
}
