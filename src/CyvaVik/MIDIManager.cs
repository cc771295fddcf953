/*
 * Manages one MIDI connection to the target device: it finds and opens matching input and output
 * ports, sends SysEx requests and settings, and parses the SysEx replies that come back. Incoming
 * data arrives through MIDIReceived, is reassembled in _rcvBuffer, classified by the message
 * handler, and handed to one-shot blocks or persistent delegates on the UI dispatcher. Sends run
 * on thread-pool threads and are serialized by _semaphore. ExclusiveProcessControl also sets
 * _currentState so the reply handlers know when to Signal the output handle. Device-count changes,
 * launch and resume all lead to an ID request plus an edit-buffer dump request, and
 * CanCommunication is set once that exchange completes.
 */
using System;
using System.Collections.Generic;
using CyvaVik;
using Camel.MIDI;
using System.Windows.Threading;
using Camel.DataManagement;
using System.Threading;
using System.Runtime.InteropServices;
using Camel.DataManagement.D268;
using Camel.Alert;
using Camel.DeviceConnect;

namespace CyvaVik
{
    /// <summary>
    /// デバイスのMIDIによるメッセージ送信、デバイスからのMIDIメッセージの受信などの処理をする。
    /// </summary>
    public class MIDIManager
    {
        #region フィールド

        #region Singleton

        /// <summary>
        /// Created by the static initializer; the constructor is private, so SharedMIDIManager
        /// returns this single instance for the whole process.
        /// </summary>
        private static MIDIManager _sharedMIDIManager = new MIDIManager();

        #endregion

        #region MIDI関連ハンドル

        /// <summary>
        /// Output side: opens output ports, sends SysEx through SendSyncSysexMessage and
        /// SendAsyncSysexMessage, and receives Signal and CancelReceiveWait calls from the receive
        /// and cancel paths.
        /// </summary>
        private CyvaVik.MIDIOut.MIDIOutputPortHandle _handleOut;
        /// <summary>
        /// Input side; the constructor points its MIDIRcvDelegate at MIDIReceived, and that is the
        /// only route by which incoming data reaches ReadMIDIData.
        /// </summary>
        private CyvaVik.MIDIIn.MIDIInputPortHandle _handleIn;
        /// <summary>
        /// Builds outgoing packets and classifies incoming SysEx. SetMIDIMessageHandler replaces
        /// it, first in the constructor and again when an ID reply with an accepted device ID
        /// arrives.
        /// </summary>
        private MIDIMessageHandler.MIDIMessageHandler_Windows _messageHandler;

        #endregion

        #region ユーザーの処理を格納するハンドル

        /// <summary>
        /// Every receive callback, send completion and error result is posted through BeginInvoke
        /// on this dispatcher. While it is null, replies are still parsed but their results are not
        /// delivered to anyone.
        /// </summary>
        private Dispatcher _mainThreadDispatcher;

        // オブジェクトをロックするためのオブジェクト
        private object _lock;

        //バルク送受信モード
        private CommunicationState _currentState;
        //適用の受信待ちかどうか
        private Semaphore _semaphore;

        #endregion

        #region 確立しているコールバック

        //デバイス情報の受信デリゲート
        private ReceiveDeviceInfoDelegate _rcvDeviceInfoDelegate;

        //エディット バッファの受信デリゲート
        private ReceiveEditBufferDelegate _rcvEditBufferDelegate;

        //グローバル設定データの受信デリゲート
        private ReceiveGlobalSettingDelegate _rcvGlobalSettingDelegate;

        //パラメータチェンジの受信デリゲート
        private ReceiveParamChangeDelegate _rcvParamChangeDelegate;

        #endregion

        #region 使い捨てのコールバック

        //デバイス情報の受信ブロック
        private ReceiveDeviceInfoDelegate _rcvDeviceInfoBlock;

        //エディット バッファの受信ブロック
        private ReceiveEditBufferDelegate _rcvEditBufferBlock;

        //コンプリート処理ブロック
        private ReceiveCompletionDelegate _asyncCompletionBlock;

        #endregion

        #region 受信用バッファ

        /// <summary>
        /// Holds the bytes of a SysEx message whose end byte has not arrived yet, starting at its
        /// start byte; it is empty whenever no partial message is pending.
        /// </summary>
        private byte[] _rcvBuffer;

        #endregion

        #endregion

        #region プロパティ


        #region Public MIDI Port Operations

        /// <summary>
        /// Static passthroughs to the port handle classes. Port numbers run from 0 to one below the
        /// returned count, and the name matching below reads szPname from the capability records.
        /// </summary>
        public static uint GetMIDIOutPortNum()
        {
            return CyvaVik.MIDIOut.MIDIOutputPortHandle.GetMIDIOutPortNum();
        }

        public static uint GetMIDIInPortNum()
        {
            return CyvaVik.MIDIIn.MIDIInputPortHandle.GetMIDIInPortNum();
        }

        public static MidiOutCapsA GetMIDIOutPortInformation(int portNum)
        {
            return CyvaVik.MIDIOut.MIDIOutputPortHandle.GetMIDIOutPortInformation(portNum);
        }

        public static MidiInCapsA GetMIDIInPortInformation(int portNum)
        {
            return CyvaVik.MIDIIn.MIDIInputPortHandle.GetMIDIInPortInformation(portNum);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The accessor for the single instance; the static connection helpers further down route
        /// all their sends through it.
        /// </summary>
        public static MIDIManager SharedMIDIManager
        {
            get { return _sharedMIDIManager; }
        }

        #endregion

        #endregion

        #region MIDIデバイス接続関連

        /// <summary>
        /// The length of each TARGET_* array. The matching loops index all of these arrays with the
        /// same value, so entry j of every array describes the same device.
        /// </summary>
        private const uint TARGET_DEVICE_NAME_NUMS = 1;

        /// <summary>
        /// A port matches only when its upper-cased name contains both the _1 entry and the _2
        /// entry at the same index. This is a substring test, so the entries must themselves be
        /// upper case to match.
        /// </summary>
        private readonly string[] TARGET_DEVICE_NAMES_OUT_1 = { "MIDIOUT2" };
        private readonly string[] TARGET_DEVICE_NAMES_OUT_2 = { "ZOOM UAC-8 MIDI" };
        private readonly string[] TARGET_DEVICE_NAMES_IN_1 = { "MIDIIN2" };
        private readonly string[] TARGET_DEVICE_NAMES_IN_2 = { "ZOOM UAC-8 MIDI" };
        /// <summary>
        /// The display name copied into DevicePortInfo.Name for each port pair that
        /// UpdateDevicePortList finds.
        /// </summary>
        private readonly string[] TARGET_DEVICE_MENU_NAMES = { "ZOOM UAC-8" };
        /// <summary>
        /// The device IDs accepted from an ID reply in SendIDReqAndEditBufReq. A reply with any
        /// other ID raises ConnectionChanged(false) and does not install a handler.
        /// </summary>
        readonly ushort[] kTargetDeviceIDS = { SysExConst.ZM_DEVICE_ID_D268 };

        /// <summary>
        /// デバイスポートに関する情報を格納するリスト
        /// </summary>
        private List<DevicePortInfo> devicePortInfoList;

        /// <summary>
        /// ConnectProcess tries up to TIMEOUT_MAX_COUNT times in each port direction and sleeps
        /// TIMEOUT_MILLISEC after each miss. With 10 × 500 ms, the output search can take about 5
        /// seconds and the input search another 5.
        /// </summary>
        private readonly int TIMEOUT_MAX_COUNT = 10;
        private readonly int TIMEOUT_MILLISEC = 500;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private MIDIManager()
        {
            // No port is opened here. Connect, ConnectAtIndex and the connection routines open
            // them later, and CanCommunication stays false until an ID exchange completes.
            _lock = new object();

            // Starts empty because ReadMIDIData treats a zero length as "no partial message
            // pending".
            _rcvBuffer = new byte[0];

            //デバイスのIDを初期化している
            SetMIDIMessageHandler(SysExConst.ZM_DEVICE_ID_D268);

            // Stays null until the UI assigns MainThreadDispatcher; until then no result is
            // delivered.
            _mainThreadDispatcher = null;

            // デリゲートのnull初期化
            _rcvDeviceInfoDelegate = null;
            _rcvEditBufferDelegate = null;
            _rcvGlobalSettingDelegate = null;
            _rcvParamChangeDelegate = null;
            _rcvDeviceInfoBlock = null;
            _rcvEditBufferBlock = null;
            _asyncCompletionBlock = null;

            // セマフォ初期化
            _semaphore = new Semaphore(1, 1);
            // Both semaphores allow a single holder. _semaphore serializes sends on pool threads,
            // and connectSemaphore stops ConnectProcess runs from overlapping.
            connectSemaphore = new Semaphore(1, 1);

            // Idle is the only state in which ExclusiveProcessControl accepts new work and in
            // which CancelCurrentMIDISend returns without waiting.
            _currentState = CommunicationState.CommStateIdle;

            // The handle objects live as long as this instance. Disconnect closes their ports but
            // keeps the objects, so later opens reuse them.
            _handleOut = new CyvaVik.MIDIOut.MIDIOutputPortHandle();
            _handleIn = new CyvaVik.MIDIIn.MIDIInputPortHandle();

            //受信ハンドラを設定しておく
            _handleIn.MIDIRcvDelegate = MIDIReceived;

            //通信不可能として初期化しておく。
            CanCommunication = false;
        }

        /// <summary>
        /// Runs on the finalizer thread and only closes the ports; unlike Disconnect, it does not
        /// cancel pending sends or clear the receive buffer.
        /// </summary>
        ~MIDIManager()
        {
            ClosePorts();
        }

        #endregion

        #region ユーザー操作メソッド

        #region MIDI接続部分

        /// <summary>
        /// 指定の入力ポートおよび出力ポートに対して、接続を行う。
        /// </summary>
        /// <param name="inputPortNum"></param>
        /// <param name="outputPortNum"></param>
        /// <returns></returns>
        public ZMIDIReturn_t Connect(int inputPortNum, int outputPortNum)
        {
            ZMIDIReturn_t ret;

            // Opens the output port before the input port. If the output open fails, the input
            // port is left alone and that failure is returned; otherwise the input port's result
            // is returned.
            ret = OpenOutputPort(outputPortNum);
            if (ret != ZMIDIReturn_t.ZMIDIReturnComplete)
            {
                return ret;
            }

            return OpenInputPort(inputPortNum);
        }

        /// <summary>
        /// 入力ポートを指定して、MIDI入力を開始します。
        /// </summary>
        /// <param name="portNum"></param>
        /// <returns></returns>
        public ZMIDIReturn_t OpenInputPort(int portNum)
        {
            return _handleIn.OpenMIDIInPort(portNum);
        }

        /// <summary>
        /// 出力ポートを指定して、MIDI出力を開始します。
        /// </summary>
        /// <param name="portNum"></param>
        /// <returns></returns>
        public ZMIDIReturn_t OpenOutputPort(int portNum)
        {
            return _handleOut.OpenMIDIOutPort(portNum);
        }

        /// <summary>
        /// 指定した入力ポートの接続を確認します。
        /// </summary>
        /// <param name="portNum"></param>
        /// <returns></returns>
        public Boolean IsConnectingInputPort(int portNum)
        {
            // Checks one specific port number on the handle, whereas IsConnecting() only asks
            // whether each handle is active at all.
            return _handleIn.IsConnectingInputPort(portNum);
        }

        /// <summary>
        /// 指定した出力ポートの接続を確認します。
        /// </summary>
        /// <param name="portNum"></param>
        /// <returns></returns>
        public Boolean IsConnectingOutputPort(int portNum)
        {
            return _handleOut.IsConnectingOutputPort(portNum);
        }

        /// <summary>
        /// MIDIの入力・出力が稼動しているかどうか。
        /// </summary>
        /// <returns></returns>
        public Boolean IsConnecting()
        {
            // Requires both directions. With only one port open this returns false, so the
            // connection routines treat a half-open state as unconnected and run ConnectProcess
            // again.
            return (_handleOut.IsConnecting() && _handleIn.IsConnecting());
        }

        /// <summary>
        /// 接続済みデバイスと通信を行っても問題ないか
        /// </summary>
        /// <returns></returns>
        public bool CanCommunication { get; set; }

        #endregion


        /// <summary>
        /// MIDIの処理を停止するメソッド
        /// </summary>
        /// <returns></returns>
        public ZMIDIReturn_t Disconnect()
        {
            // 保留中のMidiメッセージのキャンセル
            CancelCurrentMIDISend(10000);

            // レシーブの停止
            _handleOut.ForcedReceiveStop();

            // ハンドラのクローズ
            ClosePorts();

            // 受信バッファをクリア (after the input port is closed, so no received data is parsed meanwhile)
            Array.Resize<byte>(ref _rcvBuffer, 0);

            // Returns Complete whatever CancelCurrentMIDISend reported, including a wait that ran
            // past its 10000 ms limit.
            return ZMIDIReturn_t.ZMIDIReturnComplete;
        }

        /// <summary>
        /// 入力・出力ポートを閉じる
        /// </summary>
        private void ClosePorts()
        {
            // Closes output, then input; the finalizer calls this too.
            _handleOut.ClosePort();
            _handleIn.ClosePort();
        }

        /// <summary>
        /// Returns NoConnect when neither port is active, Success when nothing is in progress or
        /// the state returns to Idle within timeout milliseconds, and Failed otherwise. The
        /// one-shot receive blocks are cleared in every case, before the connection check.
        /// </summary>
        private ZMIDICancelState_t CancelCurrentMIDISend(int timeout)
        {
            if (_rcvDeviceInfoBlock != null)
            {
                // 他者が処理を行っている可能性があるため、こちらから適用はしない。
                _rcvDeviceInfoBlock = null;
            }

            if (_rcvEditBufferBlock != null)
            {
                // 他者が処理を行っている可能性があるため、こちらから適用はしない。
                _rcvEditBufferBlock = null;
            }

            // Returns early only when both handles report inactive; with one port still open, the
            // state check below still runs.
            if (!_handleOut.IsConnecting() && !_handleIn.IsConnecting())
            {
                // 通信を行っていないので、処理を終了する。
                return ZMIDICancelState_t.ZMIDICancelStateNoConnect;
            }

            // Example: during an ID request the state is CommStateIDRequest. CancelReceiveWait is
            // called on the output handle, and the spin ends once the ExclusiveProcessControl
            // worker has set the state back to Idle after its main process returns.
            if (_currentState != CommunicationState.CommStateIdle)
            {
                // 受信を待っている最中なので、待ちのセマフォを解放する。
                _handleOut.CancelReceiveWait();

                // 現在のサイン = Idle(= 0となるまで待つ)
                // The state, not the semaphore: the semaphore goes back on the UI thread, which
                // may be the one waiting here.
                if (!SpinWait.SpinUntil(() => _currentState == CommunicationState.CommStateIdle, timeout))
                {
                    return ZMIDICancelState_t.ZMIDICancelStateFailed;
                }
            }

            return ZMIDICancelState_t.ZMIDICancelStateSuccess;
        }

        #endregion

        #region 受信関連

        /* 送信（MIDI通信）の受信はこちら＊受信した情報は/CyvaVik/MIDIMessageHandler_Windowsクラスの関数でOK、NGなどの値を判定("AnalyzeSysExType")***/
        /// <summary>
        /// Midiデータを受信したときに発生するデリゲートハンドラ
        /// </summary>
        /// <param name="header"></param>
        public void MIDIReceived(MidiHdr header)
        {
            // Assigned to the input handle's MIDIRcvDelegate. Each call carries one recorded
            // buffer, which may hold a whole SysEx message, several of them, or only part of one.
            ReadMIDIData(header);
        }

        /// <summary>
        /// MIDIデータを読み込むためのメソッド
        /// </summary>
        /// <param name="header"></param>
        private void ReadMIDIData(MidiHdr header)
        {
            //--------------------------------
            // 受信バッファに連結する
            //--------------------------------
            if (_rcvBuffer.Length == 0)
            {
                // 受信バッファのサイズを変更する。
                Array.Resize<byte>(ref _rcvBuffer, header.dwBytesRecorded);

                // 受信データを格納する領域からデータをコピーし、転送先へと加えていく。
                Marshal.Copy(header.lpData, _rcvBuffer, 0, header.dwBytesRecorded);
            }
            else
            {
                // Append path: the new dwBytesRecorded bytes are copied from unmanaged lpData into
                // a temporary array and then placed after the pending partial message, so the scan
                // below sees one contiguous message.
                int existDataLength = _rcvBuffer.Length;

                // 受信バッファのサイズを変更する。
                Array.Resize<byte>(ref _rcvBuffer, existDataLength + header.dwBytesRecorded);

                // 受信データを格納する領域からデータをコピーし、転送先へと加えていく。
                byte[] newRcvData = new byte[header.dwBytesRecorded];
                Marshal.Copy(header.lpData, newRcvData, 0, header.dwBytesRecorded);

                //既に領域のあるバッファから、新しい領域へと転送を行う。
                Array.Copy(newRcvData, 0, _rcvBuffer, existDataLength, header.dwBytesRecorded);
            }

            //---------------------------------------------
            // 受信バッファから解析する
            //---------------------------------------------
            ushort cnt = (ushort)_rcvBuffer.Length;
            // Each start byte opens a search for the next end byte. A complete message goes to
            // AnalyzeReceiveData with its start index and a length that counts both framing bytes.
            // Example: [start, a, b, end, start, c] gives one message at index 0 with length 4 and
            // keeps [start, c] for the next call. Bytes outside any start..end span are dropped by
            // the clear at the end.
            for (int i = 0; i < cnt; i++)
            {
                if (_rcvBuffer[i] == SysExConst.SYS_EX_STATUS)// 240
                {
                    // SYSEXの開始フラグを検出したら、SYSEXの終了バイト（f7）が検出されるまでを繰り返す。
                    for (int j = i; j < cnt; j++)
                    {
                        // 読み込むデータ長
                        ushort readLength = (ushort)(j - i + 1);
                        // Reached at the last byte of the buffer when no end byte has been seen.
                        // Bytes i..j (readLength = j - i + 1) are moved to the front and the
                        // buffer is shrunk to them, and the method returns before the final clear.
                        if (j >= cnt - 1 && _rcvBuffer[j] != SysExConst.EOX)// 247
                        {
                            // SYSEXの終了が来ていない。
                            // 次のデータを受信するために、現時点での_rcvBufferを残しておき、
                            // 後続処理はbreakによって、受信処理を抜ける。
                            // _rcvBufferはi（SYSEXの開始）位置からj（現時点での受信）までのデータになっているため、
                            // 余分なデータは削除する。

                            byte[] tmpRcv = new byte[readLength];
                            Array.Copy(_rcvBuffer, i, tmpRcv, 0, readLength);

                            Array.Resize<byte>(ref _rcvBuffer, readLength);
                            Array.Copy(tmpRcv, _rcvBuffer, readLength);
                            //次のデータ引渡しがあるまで、繰り返し
                            return;
                        }
                        else if (_rcvBuffer[j] == SysExConst.EOX)
                        {
                            // SYSEXの終了を検出
                            AnalyzeReceiveData(_rcvBuffer, (ushort)i, readLength);

                            // 次のSYSEXを検出するために、SYSEXの終了位置からループを継続
                            i = j;
                            // Setting i = j, followed by the outer loop's own increment, resumes
                            // the scan at the byte after the end byte.
                            break;
                        }
                    }
                }
            }

            // ループの終了後に_rcvBufferの領域を初期化（0）する。
            // 処理が終了した段階で、配列に不必要なデータが残っていないはずのため、
            // 初期化をする。
            Array.Resize<byte>(ref _rcvBuffer, 0);
        }

        /// <summary>
        /// 取得したデータの内容を分析し、適切な受信処理へと振り分けるメソッド
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        private void AnalyzeReceiveData(byte[] data, ushort startIndex, ushort length)
        {
            ZMIDIReturn_t retStatus = ZMIDIReturn_t.ZMIDIReturnComplete;
            // Two kinds of message are handled: normal SysEx is routed by function code and
            // universal non-real-time SysEx by sub-ID. Any other type, and any unknown code or
            // sub-ID, goes no further.
            SysExType_t sysExType = _messageHandler.AnalyzeSysExType(data, startIndex, length, ref retStatus);
            if (sysExType == SysExType_t.SYS_EX_TYPE_NORMAL)
            {
                FunctionCode_t functionCode = _messageHandler.AnalyzeSysExFunctionCode(data, startIndex, length, ref retStatus);
                if (functionCode != FunctionCode_t.FUNC_CODE_EX_UNKNOWN)
                {
                    retStatus = ReceiveSysExMessageProcess(functionCode, data, startIndex, length);
                }
            }
            else if (sysExType == SysExType_t.SYS_EX_TYPE_UNIV_NON_RT)
            {
                UnivSysExSubID_t subID = _messageHandler.AnalyzeUniversalSysExSubID(data, startIndex, length, ref retStatus);
                if (subID != UnivSysExSubID_t.UNIV_SYS_EX_UNKNOWN)
                {
                    retStatus = ReceiveUniversalSysExMessageProcess(subID, data, startIndex, length);
                }
            }
        }

        /// <summary>
        /// SysEx（ユニバーサルを除く）メッセージの受信処理
        /// </summary>
        /// <param name="functionCode"></param>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        private ZMIDIReturn_t ReceiveSysExMessageProcess(FunctionCode_t functionCode, byte[] data, ushort startIndex, ushort length)
        {
            // Each case parses its data on the receiving thread and posts only the delivery to the
            // dispatcher; function codes not listed fall through, and Complete is returned.
            ZMIDIReturn_t retStatus = ZMIDIReturn_t.ZMIDIReturnComplete;

            switch (functionCode)
            {
                // 各機能処理
                case FunctionCode_t.FUNC_CODE_EDIT_BUF_DUMP: // エディットバッファの受信用コード
                    {
                        // For an edit-buffer dump, the unit count comes from the header and the
                        // payload starts 7 bytes into the message. Example: a 20-byte message at
                        // startIndex 100 copies 13 bytes starting at index 107, trailing end byte
                        // included, because length counts both framing bytes.
                        ushort numberOfEditBufferUnit = _messageHandler.GetNumberOfReceivedEditBufferUnit(data, startIndex);
                        byte[] bufToEditBufferUnit = new byte[(length - 7)];

                        Array.Copy(data, startIndex + 7, bufToEditBufferUnit, 0, length - 7);

                        EditBuffer_t editBuffer = _messageHandler.AllocateEditBuffer(bufToEditBufferUnit, numberOfEditBufferUnit);

                        if (_mainThreadDispatcher != null)
                        {
                            // The one-shot block takes precedence over the persistent delegate,
                            // and only one of them runs for a given dump. The block is not cleared
                            // here; in this class only CancelCurrentMIDISend clears it.
                            _mainThreadDispatcher.BeginInvoke(new ReceiveMessageDelegate(() =>
                            {
                                if (_rcvEditBufferBlock != null)
                                {
                                    _rcvEditBufferBlock(editBuffer);
                                }
                                else if (_rcvEditBufferDelegate != null)
                                {
                                    _rcvEditBufferDelegate(editBuffer);
                                }

                                // Signal is called only while a dump-request or
                                // factory-reset-request state is current, and only after the
                                // callback above has run on the dispatcher thread.
                                if (_currentState == CommunicationState.CommStateEditBufferDumpRequest
                                    || _currentState == CommunicationState.CommStateFactoryResetRequest)
                                {
                                    _handleOut.Signal();
                                }
                            }));
                        }
                    }
                    break;
                case FunctionCode_t.FUNC_CODE_GLOBAL_SETTING_DUMP: // グローバル設定の受信用コード
                    {
                        // For a global setting, the handler derives the count from the message
                        // length alone, and the payload starts 5 bytes in. There is no one-shot
                        // block and no Signal here.
                        ushort numberOfGlobalSetting = _messageHandler.GetNumberOfReceivedGlobalSetting(length);
                        byte[] bufToGlobalSetting = new byte[(length - 5)];

                        Array.Copy(data, startIndex + 5, bufToGlobalSetting, 0, length - 5);

                        GlobalSetting_t globalSetting = _messageHandler.AllocateGlobalSetting(bufToGlobalSetting, numberOfGlobalSetting);

                        if (_mainThreadDispatcher != null)
                        {
                            _mainThreadDispatcher.BeginInvoke(new ReceiveMessageDelegate(() =>
                            {
                                if (_rcvGlobalSettingDelegate != null)
                                {
                                    _rcvGlobalSettingDelegate(globalSetting);
                                }
                            }));
                        }
                    }
                    break;
                case FunctionCode_t.FUNC_CODE_PARAM_CHANGE: // パラメータチェンジ
                    {
                        // For a parameter change, the payload also starts 5 bytes in, is parsed as
                        // exactly one unit, and only element 0 is delivered.
                        byte[] bufToEditBufferUnit = new byte[(length - 5)];

                        Array.Copy(data, startIndex + 5, bufToEditBufferUnit, 0, length - 5);

                        EditBufferUnit_t[] editBufferUnit = _messageHandler.AllocateEditBufferUnit(bufToEditBufferUnit, 1);

                        if (_mainThreadDispatcher != null)
                        {
                            _mainThreadDispatcher.BeginInvoke(new ReceiveMessageDelegate(() =>
                            {
                                if (_rcvParamChangeDelegate != null)
                                {
                                    _rcvParamChangeDelegate(editBufferUnit[0]);
                                }
                            }));
                        }
                    }
                    break;

            }

            return retStatus;
        }

        /// <summary>
        /// Universal Non RealTimeメッセージの受信処理
        /// </summary>
        /// <param name="subID"></param>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        private ZMIDIReturn_t ReceiveUniversalSysExMessageProcess(UnivSysExSubID_t subID, byte[] data, ushort startIndex, ushort length)
        {
            ZMIDIReturn_t retStatus = ZMIDIReturn_t.ZMIDIReturnComplete;

            switch (subID)
            {
                // 各機能処理
                case UnivSysExSubID_t.UNIV_SYS_EX_SUB_ID_ID_REPLY:
                    {
                        // The device info is parsed from the whole message, framing bytes
                        // included, unlike the cases above, which copy out a payload first.
                        DeviceInfo_t deviceInfo = _messageHandler.AllocateDeviceInfo(data, startIndex, length);

                        if (_mainThreadDispatcher != null)
                        {
                            // Delivery follows the same rule as the edit-buffer dump: a one-shot
                            // block set by an ID request wins over the persistent delegate. Signal
                            // follows only in CommStateIDRequest, which both ID request methods
                            // set through ExclusiveProcessControl.
                            _mainThreadDispatcher.BeginInvoke(new ReceiveMessageDelegate(() =>
                            {
                                // 一時的に設定されているハンドルが優先されるようにする。
                                if (_rcvDeviceInfoBlock != null)
                                {
                                    _rcvDeviceInfoBlock(deviceInfo);
                                }
                                else if (_rcvDeviceInfoDelegate != null)
                                {
                                    _rcvDeviceInfoDelegate(deviceInfo);
                                }

                                // 「ID要求」時はセマフォの開放を行う。
                                if (_currentState == CommunicationState.CommStateIDRequest)
                                {
                                    _handleOut.Signal();
                                }
                            }));
                        }
                    }
                    break;
            }

            return retStatus;
        }
        #endregion

        #region 各種操作インターフェース

        /// <summary>
        /// 排他処理
        /// </summary>
        /// <param name="state"></param>
        /// <param name="mainProcess"></param>
        /// <param name="completion"></param>
        /// <param name="error"></param>
        private void ExclusiveProcessControl(CommunicationState state, MainProcessDelegate mainProcess,
                                             ReceiveCompletionDelegate completion, ReceiveErrorDelegate error)
        {
            // The Idle check runs on the caller's thread before any work is queued. A call made
            // while another exclusive operation is in progress is dropped, and neither completion
            // nor error is invoked for it.
            if (_currentState != CommunicationState.CommStateIdle)
            {
                return;
            }

            // The worker takes _semaphore, publishes the state so the reply handlers can Signal,
            // runs mainProcess synchronously on the pool thread, returns to Idle, and then posts
            // the result. The semaphore is released inside the posted callback after completion or
            // error has run, so the next queued send waits until the UI thread has handled this
            // result.
            System.Threading.ThreadPool.QueueUserWorkItem((objects) =>
            {
                ZMIDIReturn_t rval = ZMIDIReturn_t.ZMIDIReturnComplete;

                _semaphore.WaitOne(Timeout.Infinite);
                _currentState = state;

                if (mainProcess != null)
                {
                    // A null mainProcess leaves rval at Complete, so the completion callback is
                    // posted.
                    rval = mainProcess();
                }

                _currentState = CommunicationState.CommStateIdle;

                if (_mainThreadDispatcher != null)
                {
                    _mainThreadDispatcher.BeginInvoke(new ProcessExclusiveResultDelegate(() =>
                    {
                        // Any status other than Complete that mainProcess returns is passed to
                        // error unchanged.
                        if (rval != ZMIDIReturn_t.ZMIDIReturnComplete)
                        {
                            if (error != null)
                            {
                                error(rval);
                            }
                        }
                        else
                        {
                            if (completion != null)
                            {
                                completion();
                            }
                        }

                        _semaphore.Release();
                    }));
                }
            });
        }

        /// <summary>
        /// IDリクエストメッセージを送信
        /// </summary>
        public void SendSysexIDRequest(ReceiveDeviceInfoDelegate receiveBlock,
                                       ReceiveCompletionDelegate completionBlock,
                                       ReceiveErrorDelegate errorBlock)
        {
            ExclusiveProcessControl(CommunicationState.CommStateIDRequest,
                () =>
                {
                    // The one-shot block is set inside the worker after _semaphore is held, so it
                    // replaces an earlier block only when this request actually starts. A null
                    // receiveBlock leaves the block cleared, and the reply then goes to the
                    // persistent delegate.
                    if (_rcvDeviceInfoBlock != null)
                    {
                        _rcvDeviceInfoBlock = null;
                    }
                    if (receiveBlock != null)
                    {
                        _rcvDeviceInfoBlock = receiveBlock;
                    }

                    // The status from SendSyncSysexMessage becomes this main process's result, and
                    // that result decides whether completion or error is posted.
                    MIDIPacket_t packet = _messageHandler.AllocateUniversalSysExMessage(
                             UnivSysExSubID_t.UNIV_SYS_EX_SUB_ID_ID_GENERAL_INFO,
                             UnivSysExSubID_t.UNIV_SYS_EX_SUB_ID_ID_REQUEST);

                    //ここでパケットが送信されている！

                    return _handleOut.SendSyncSysexMessage(packet.data, 5, 5000, 0);

                }, completionBlock, errorBlock);
        }

        /// <summary>
        /// エディットバッファダンプリクエストメッセージを送信
        /// </summary>
        public void SendSysexEditBufDumpRequest(ReceiveEditBufferDelegate receiveBlock, ReceiveCompletionDelegate completion,
                                                ReceiveErrorDelegate error)
        {
            // This method does not go through ExclusiveProcessControl: _currentState stays as it
            // is, so the edit-buffer handler does not Signal for this request, and the Idle check
            // is skipped. Its only ordering with other sends comes from _semaphore.
            System.Threading.ThreadPool.QueueUserWorkItem((objects) =>
            {
                ZMIDIReturn_t rval = ZMIDIReturn_t.ZMIDIReturnComplete;

                _semaphore.WaitOne(Timeout.Infinite);

                MIDIPacket_t packet = _messageHandler.AllocateEditBufferDumpRequestMessage();

                // _asyncCompletionBlock is shared by all async senders. It is assigned only after
                // _semaphore is held, so it still holds this caller's completion when the callback
                // reads it.
                _asyncCompletionBlock = completion;

                // _semaphore stays held across the asynchronous send. It is released in the
                // completion callback or, when the send call itself does not return Complete, in
                // the failure branch below.
                rval = _handleOut.SendAsyncSysexMessage(packet.data, 5000, new MIDIOut.MIDIOutputPortHandle.MIDICompletionDelegate(() =>
                {
                    // Completion is posted only when both a dispatcher and a completion block are
                    // present, but the semaphore is released either way.
                    if (_mainThreadDispatcher != null)
                    {
                        if (_asyncCompletionBlock != null)
                        {
                            _mainThreadDispatcher.BeginInvoke(_asyncCompletionBlock);
                        }
                    }

                    _semaphore.Release();
                }));

                if (rval != ZMIDIReturn_t.ZMIDIReturnComplete)
                {
                    if (_mainThreadDispatcher != null)
                    {
                        if (error != null)
                        {
                            _mainThreadDispatcher.BeginInvoke(new SendResultDelegate(() =>
                            {
                                error(rval);
                            }));
                        }
                    }

                    _semaphore.Release();
                }

            });
        }


        /// <summary>
        /// IDリクエストとエディットバッファダンプリクエストを連続して送信
        /// </summary>
        public void SendSysexIDRequestAndEditBufDumpRequest(ReceiveDeviceInfoDelegate receiveBlock, ReceiveCompletionDelegate completionBlock,
                                ReceiveErrorDelegate errorBlock)
        {
            // Both sends run inside one exclusive operation whose state stays CommStateIDRequest
            // throughout. The ID reply therefore Signals, but the edit-buffer dump that follows
            // does not, so the end of the dump request is detected through the async completion
            // flag instead.
            ExclusiveProcessControl(CommunicationState.CommStateIDRequest,
                () =>
                {
                    ZMIDIReturn_t retVal = ZMIDIReturn_t.ZMIDIReturnComplete;

                    if (_rcvDeviceInfoBlock != null)
                    {
                        _rcvDeviceInfoBlock = null;
                    }
                    if (receiveBlock != null)
                    {
                        _rcvDeviceInfoBlock = receiveBlock;
                    }

                    //IDリクエストを投げかける
                    MIDIPacket_t idRqPacket = _messageHandler.AllocateUniversalSysExMessage(
                             UnivSysExSubID_t.UNIV_SYS_EX_SUB_ID_ID_GENERAL_INFO,
                             UnivSysExSubID_t.UNIV_SYS_EX_SUB_ID_ID_REQUEST);
                    // The ID request goes out first. If it fails, its status is returned at once
                    // and the dump request is never sent.
                    retVal = _handleOut.SendSyncSysexMessage(idRqPacket.data, 5, 5000, 0);

                    if (retVal != ZMIDIReturn_t.ZMIDIReturnComplete)
                    {
                        return retVal;
                    }

                    bool isFinished = false;
                    // The output handle's completion callback for the dump request sets
                    // isFinished; the worker polls that flag below instead of blocking on a
                    // signal.
                    var del = new MIDIOut.MIDIOutputPortHandle.MIDICompletionDelegate(()=>{ isFinished = true; });//コンプリート処理を行うかどうかのフラグ

                    //ダンプリクエストを投げかける
                    MIDIPacket_t dpRqPacket = _messageHandler.AllocateEditBufferDumpRequestMessage();
                    retVal = _handleOut.SendAsyncSysexMessage(dpRqPacket.data, 5000, del);

                    if (retVal != ZMIDIReturn_t.ZMIDIReturnComplete)
                    {
                        return retVal;
                    }

                    // Polls with 1 ms sleeps for up to 10000 iterations, which is roughly 10
                    // seconds or more, since Thread.Sleep(1) can take longer than 1 ms. If
                    // isFinished is still false after the sleep at i = 9999, the result becomes
                    // Error.
                    for (int i = 0; i < 10000; i++)
                    {
                        if (isFinished)
                        {
                            break;
                        }
                        Thread.Sleep(1);

                        if (i >= 9999)
                        {
                            retVal = ZMIDIReturn_t.ZMIDIReturnError;
                        }
                    }


                    // Complete means both sends were accepted and the dump's completion callback
                    // ran. Any edit-buffer dump the device sends back is delivered separately by
                    // ReceiveSysExMessageProcess.
                    return retVal;
                },
                completionBlock, errorBlock);
        }

        /// <summary>
        /// 指定のパラメータ値に対して、Midiで値を変更する。
        /// </summary>
        /// <param name="section"></param>
        /// <param name="channel"></param>
        /// <param name="param"></param>
        /// <param name="value"></param>
        /// <param name="completion"></param>
        /// <param name="error"></param>
        public void SendSysexParameterChange(byte section, byte channel, byte param, ushort value,
                                             ReceiveCompletionDelegate completion,
                                             ReceiveErrorDelegate error)
        {
            // A pool thread takes _semaphore, builds the packet, records completion in the shared
            // _asyncCompletionBlock, and releases the semaphore on completion or on immediate
            // failure. Because it bypasses _currentState, a parameter change can wait behind an
            // exclusive operation but is never rejected by one.
            System.Threading.ThreadPool.QueueUserWorkItem((objects) =>
            {
                ZMIDIReturn_t rval = ZMIDIReturn_t.ZMIDIReturnComplete;

                _semaphore.WaitOne(Timeout.Infinite);

                // section, channel, param and value are packed exactly as given; nothing here
                // applies ValidatingParameterValue.
                MIDIPacket_t packet = _messageHandler.AllocateParameterChangeMessage(section, channel, param, value);

                _asyncCompletionBlock = completion;

                //ここからデバイスにMIDI送信
                rval = _handleOut.SendAsyncSysexMessage(packet.data, 5000, new MIDIOut.MIDIOutputPortHandle.MIDICompletionDelegate(() =>
               {
                    if (_mainThreadDispatcher != null)
                    {
                        if (_asyncCompletionBlock != null)
                        {
                            _mainThreadDispatcher.BeginInvoke(_asyncCompletionBlock);
                        }
                    }

                    _semaphore.Release();
                }));

                if (rval != ZMIDIReturn_t.ZMIDIReturnComplete)
                {
                    if (_mainThreadDispatcher != null)
                    {
                        if (error != null)
                        {
                            _mainThreadDispatcher.BeginInvoke(new SendResultDelegate(() =>
                            {
                                error(rval);
                            }));
                        }
                    }

                    _semaphore.Release();
                }
            });
        }

        /// <summary>
        /// ファクトリー設定リセットメッセージを送信
        /// </summary>
        public void SendSysexFactoryResetRequest(ReceiveEditBufferDelegate receiveBlock, ReceiveCompletionDelegate completion,
                                                ReceiveErrorDelegate error)
        {
            System.Threading.ThreadPool.QueueUserWorkItem((objects) =>
            {
                ZMIDIReturn_t rval = ZMIDIReturn_t.ZMIDIReturnComplete;

                // Uses the same semaphore and shared-completion pattern as
                // SendSysexParameterChange.
                _semaphore.WaitOne(Timeout.Infinite);

                // A factory reset goes out as a parameter change: CONTROL section, channel 0,
                // FACTORY_RESET parameter, value 0. _currentState stays Idle during this call.
                MIDIPacket_t packet = _messageHandler.AllocateParameterChangeMessage((byte)Section.CONTROL, 0, (byte)PrmControl.FACTORY_RESET, 0);

                _asyncCompletionBlock = completion;

                rval = _handleOut.SendAsyncSysexMessage(packet.data, 5000, new MIDIOut.MIDIOutputPortHandle.MIDICompletionDelegate(() =>
                {
                    if (_mainThreadDispatcher != null)
                    {
                        if (_asyncCompletionBlock != null)
                        {
                            _mainThreadDispatcher.BeginInvoke(_asyncCompletionBlock);
                        }
                    }

                    _semaphore.Release();
                }));

                if (rval != ZMIDIReturn_t.ZMIDIReturnComplete)
                {
                    if (_mainThreadDispatcher != null)
                    {
                        if (error != null)
                        {
                            _mainThreadDispatcher.BeginInvoke(new SendResultDelegate(() =>
                            {
                                error(rval);
                            }));
                        }
                    }

                    _semaphore.Release();
                }

            });
        }

        /// <summary>
        /// Sends a whole edit buffer built elsewhere, for example by SendMemoryParameters or
        /// SendMixerSectionParameters, using the same semaphore and shared-completion pattern as
        /// the other async senders.
        /// </summary>
        public void SendSysexEditBuffer(EditBuffer_t editBuffer, ReceiveCompletionDelegate completion,
                                        ReceiveErrorDelegate error)
        {
            System.Threading.ThreadPool.QueueUserWorkItem((objects) =>
            {
                ZMIDIReturn_t rval = ZMIDIReturn_t.ZMIDIReturnComplete;

                _semaphore.WaitOne(Timeout.Infinite);

                MIDIPacket_t packet = _messageHandler.AllocateEditBufferMessage(editBuffer);

                _asyncCompletionBlock = completion;

                rval = _handleOut.SendAsyncSysexMessage(packet.data, 5000, new MIDIOut.MIDIOutputPortHandle.MIDICompletionDelegate(() =>
               {
                    if (_mainThreadDispatcher != null)
                    {
                        if (_asyncCompletionBlock != null)
                        {
                            _mainThreadDispatcher.BeginInvoke(_asyncCompletionBlock);
                        }
                    }

                    _semaphore.Release();
                }));

                if (rval != ZMIDIReturn_t.ZMIDIReturnComplete)
                {
                    if (_mainThreadDispatcher != null)
                    {
                        if (error != null)
                        {
                            _mainThreadDispatcher.BeginInvoke(new SendResultDelegate(() =>
                            {
                                error(rval);
                            }));
                        }
                    }

                    _semaphore.Release();
                }

            });
        }

        /// <summary>
        /// エディットバッファダンプメッセージを送信
        /// </summary>
        public void SendSysexEditBufDump(byte[] sections, byte[] channels, byte[] paramNums, ushort[] values)
        {
            // No completion or error is reported, but _semaphore is still held until the send
            // completes or fails, so later sends stay queued behind this one. The four arrays go
            // to the handler as given, and their lengths are not compared here.
            System.Threading.ThreadPool.QueueUserWorkItem((objects) =>
            {
                _semaphore.WaitOne(Timeout.Infinite);

                MIDIPacket_t packet = _messageHandler.AllocateEditBufferDumpMessage(sections, channels, paramNums, values);

                if (_handleOut.SendAsyncSysexMessage(packet.data, 5000, new MIDIOut.MIDIOutputPortHandle.MIDICompletionDelegate(() =>
                {
                    _semaphore.Release();
                })) != ZMIDIReturn_t.ZMIDIReturnComplete)
                {
                    _semaphore.Release();
                }

            });
        }

        /// <summary>
        /// MIDIメッセージのハンドラをデバイスの種類に応じて設定する。
        /// </summary>
        /// <param name="deviceID"></param>
        public void SetMIDIMessageHandler(byte deviceID)
        {
            // The factory picks the handler from the device ID. This method is called from the
            // constructor with ZM_DEVICE_ID_D268 and from SendIDReqAndEditBufReq with the ID the
            // device reports.
            _messageHandler = MIDIMessageHandler.MIDIMessageHandlerFactory.CreateHandler(deviceID);
        }

        #endregion


        #region UI操作に関連したプロパティ

        /// <summary>
        /// Write-only. It must be set before DeviceChangeDetected, ConnectDeviceOnLaunching or
        /// ConnectDeviceOnResume runs, because they post to the dispatcher directly.
        /// </summary>
        public Dispatcher MainThreadDispatcher
        {
            set { _mainThreadDispatcher = value; }
        }

        #endregion

        #region コールバックの設定

        /// <summary>
        /// These persistent receivers are used whenever no one-shot block is set. They are setters
        /// only, and assigning one replaces the previous receiver rather than adding to it.
        /// </summary>
        public ReceiveDeviceInfoDelegate RcvDeviceInfoDelegate
        {
            set { _rcvDeviceInfoDelegate = value; }
        }

        public ReceiveEditBufferDelegate RcvEditBufferDelegate
        {
            set { _rcvEditBufferDelegate = value; }
        }

        public ReceiveGlobalSettingDelegate RcvGlobalSettingDelegate
        {
            set { _rcvGlobalSettingDelegate = value; }
        }

        public ReceiveParamChangeDelegate RcvParamChangeDelegate
        {
            set { _rcvParamChangeDelegate = value; }
        }

        #endregion


        #region Device接続

        /// <summary>
        /// ユーザのアプリケーションは、このIDを使用して、アプリケーションを制御できる。
        /// </summary>
        public static String DeviceVersionString { get; set; }


        /// <summary>
        /// 接続状態の検証を行っているときにのみ実装されます。
        /// このデリゲートは非同期的に呼び出されます。
        /// </summary>
        public event ConnectBeginEventHandler ConnectBegin;

        /// <summary>
        /// 接続プロセスが終了した後に実装されます。
        /// このデリゲートは非同期的に呼び出されます。
        /// </summary>
        public event ConnectCompleteEventHandler ConnectComplete;

        /// <summary>
        /// デバイスの接続状態が変更された後にのみ実装されます。
        /// このデリゲートは非同期的に呼び出されます。
        /// </summary>
        /// < remarks>
        /// イベントハンドラに接続したデバイスを管理再把握する処理を記述する
        /// </remarks>
        public event ConnectionChangedEventHandler ConnectionChanged;

        /// <summary>
        /// 接続しているデバイスの数を再把握する
        /// </summary>
        /// < returns>数に変化があればtrue</returns>
        public bool ModifyConnectDeviceNum()
        {
            // A fresh one-element array is passed on each call, and only the returned count is
            // used.
            int deviceCount = LvZeroDongle.CheckDeviceExisted(new bool[1]);
            bool isChanged;

            // A second call with no change returns false. numberOfConnectedDevices starts at 0, so
            // the first call returns true whenever a device is present.
            isChanged = numberOfConnectedDevices != deviceCount;

            numberOfConnectedDevices = deviceCount;

            return isChanged;
        }

        /// <summary>
        /// Handles a device arrival or removal. When the count has changed it disconnects, then
        /// either reports the loss if no device is left, or waits 3 seconds on a pool thread and
        /// reconnects on the dispatcher thread. The device menu is disabled during the wait and
        /// enabled again afterwards.
        /// </summary>
        public void DeviceChangeDetected()
        {
            #region メソッドコンテンツ

            if (!ModifyConnectDeviceNum())
            {
                //イベントに変更が無ければデバイス接続を行わない
                return;
            }

            // Runs for any change in count, including a second device being added, so the current
            // session is dropped before any reconnect.
            SharedMIDIManager.Disconnect();

            if (numberOfConnectedDevices == 0)
            {
                #region S0710-2_S0670_マッピング修正(D266時仕様踏襲)_UACmonitor に起因。

                //接続するものがなくなった
                CanCommunication = false;
                ExecConnectionChanged(false);

                #endregion

                return;
            }

            //デバイス接続の開始
            if (ConnectBegin != null)
            {
                ConnectBegin(this, new ConnectBeginEventArgs());
            }

            ExecEnableDeviceMenu(false);

            // The sleep happens on a pool thread so it does not hold the dispatcher's thread; the
            // connection work then runs back on that thread.
            ThreadPool.QueueUserWorkItem((objects) =>
            {
                //ドングルの処理の完了を待つ
                Thread.Sleep(3000);
                // ConnectProcess runs inside this dispatched callback, so its retries and sleeps
                // occupy the dispatcher's thread until it returns. It is skipped when both ports
                // already report active.
                _mainThreadDispatcher.BeginInvoke(new Action(delegate()
                {
                    #region S0670_マッピング修正_UACmonitor に起因。

                    if (!SharedMIDIManager.IsConnecting())
                    {
                        ConnectProcess();
                    }

                    ExecEnableDeviceMenu(true);

                    #endregion
                }));
            });

            #endregion
        }

        /// <summary>
        /// Startup connection. After 3 seconds it checks the device count on the dispatcher thread,
        /// opens the first output port and the first input port whose names match, and on success
        /// starts the ID and edit-buffer exchange. Unlike ConnectProcess it scans only once, with
        /// no retries, and it does not disable the device menu first.
        /// </summary>
        public void ConnectDeviceOnLaunching()
        {
            #region メソッドコンテンツ
            ThreadPool.QueueUserWorkItem((objects) =>
            {
                Thread.Sleep(3000);
               
                _mainThreadDispatcher.BeginInvoke(new Action(delegate()
                {
                    // Returns early when the count equals the stored value; at launch the stored
                    // value is 0, so this means no device was found.
                    if (!ModifyConnectDeviceNum())
                    {
                        //ドングルが接続されていない
                        
                        //デバイスリストの更新を許可して終了する
                        ExecEnableDeviceMenu(true);

                        return;
                    }

                    //デバイス接続の開始
                    if (ConnectBegin != null)
                    {
                        ConnectBegin(this, new ConnectBeginEventArgs());
                    }


                    ZMIDIReturn_t ret_OpenOut = ZMIDIReturn_t.ZMIDIReturnError;
                    ZMIDIReturn_t ret_OpenIn = ZMIDIReturn_t.ZMIDIReturnError;

                    #region S0670_マッピング修正_UACmonitor に起因。

                    var ports = GetMIDIOutPortNum();

                    for (int i = 0; i < ports; i++)
                    {
                        bool isBreak = false;

                        MidiOutCapsA pPortInfo = GetMIDIOutPortInformation(i);

                        for (int j = 0; j < TARGET_DEVICE_NAME_NUMS; j++)
                        {
                            // A port matches when its upper-cased name contains both name entries.
                            // The first matching port is opened, and the outer loop stops there
                            // even if opening it failed.
                            if (pPortInfo.szPname.ToUpper().Contains(TARGET_DEVICE_NAMES_OUT_1[j]) && pPortInfo.szPname.ToUpper().Contains(TARGET_DEVICE_NAMES_OUT_2[j]))
                            {
                                ret_OpenOut = SharedMIDIManager.OpenOutputPort(i);
                                isBreak = true;
                                break;
                            }
                        }

                        if (isBreak)
                        {
                            break;
                        }
                    }

                    var ins = GetMIDIInPortNum();

                    for (int i = 0; i < ins; i++)
                    {
                        bool isBreak = false;

                        MidiInCapsA pPortInfo = GetMIDIInPortInformation(i);

                        for (int j = 0; j < TARGET_DEVICE_NAME_NUMS; j++)
                        {
                            if (pPortInfo.szPname.ToUpper().Contains(TARGET_DEVICE_NAMES_IN_1[j]) && pPortInfo.szPname.ToUpper().Contains(TARGET_DEVICE_NAMES_IN_2[j]))
                            {
                                ret_OpenIn = SharedMIDIManager.OpenInputPort(i);
                                isBreak = true;
                                break;
                            }
                        }

                        if (isBreak)
                        {
                            break;
                        }
                    }

                    bool isConnect = false;
                    // Both opens must return Complete. Otherwise Disconnect closes whichever side
                    // did open, ConnectComplete reports Failed, and an alert is shown.
                    if ((ret_OpenOut == ZMIDIReturn_t.ZMIDIReturnComplete) && (ret_OpenIn == ZMIDIReturn_t.ZMIDIReturnComplete))
                    {
                        isConnect = true;
                    }
                    else
                    {
                        SharedMIDIManager.Disconnect();
                    }

                    if (isConnect)
                    {
                        // Success is not reported here; ConnectComplete and CanCommunication are
                        // set later by the callbacks passed in SendIDReqAndEditBufReq.
                        SendIDReqAndEditBufReq();
                    }
                    else
                    {
                        if (ConnectComplete != null)
                        {
                            ConnectComplete(this, new ConnectCompleteEventArgs(ConnectEventStatus.Failed));
                        }

                        if (!isConnect)
                        {
                            Alert.ShowFailedToConnectDevice();
                        }
                    }

                    ExecEnableDeviceMenu(true);
                    #endregion
                }));
            });
            #endregion
        }

        /// <summary>
        /// Resume connection in two stages of 3 seconds each. The first stage refreshes the device
        /// count and stops if there is no device; the second calls ConnectProcess unless both ports
        /// are already active. The menu stays disabled through both waits.
        /// </summary>
        public void ConnectDeviceOnResume()
        {
            #region メソッドコンテンツ

            ExecEnableDeviceMenu(false);

            ThreadPool.QueueUserWorkItem((objects) =>
            {
                Thread.Sleep(3000);
                _mainThreadDispatcher.BeginInvoke(new Action(delegate()
                {
                    // Only the stored count matters here, not whether it changed, so a device that
                    // was present both before and after the suspend is still reconnected.
                    ModifyConnectDeviceNum();

                    if (0 >= numberOfConnectedDevices)
                    {
                        //デバイスがない
                        ExecEnableDeviceMenu(true);
                        CanCommunication = false;
                        return;
                    }

                    ExecEnableDeviceMenu(false);

                    ThreadPool.QueueUserWorkItem((objs) =>
                    {
                        //デバイスの処理の完了を待つ
                        Thread.Sleep(3000);
                        _mainThreadDispatcher.BeginInvoke(new Action(() =>
                        {
                            if (!SharedMIDIManager.IsConnecting())
                            {
                                ConnectProcess();
                            }

                            ExecEnableDeviceMenu(true);
                        }));
                    });

                }));
            });

            #endregion
        }

        /// <summary>
        /// シークエンス式で繋がっているため、タイムアウトなどによりプロセスが停止する可能性があるので、
        /// 通信を正常終了している場合以外はDisconnectしなければならない。
        /// </summary>
        private void SendIDReqAndEditBufReq()
        {
            // Starts the combined exchange with three callbacks that run on the UI thread. The
            // receive block checks the reported device ID and, on a match, installs its message
            // handler and version string; completion marks the session usable; error reports
            // Failed. This is the only place CanCommunication becomes true and ConnectComplete
            // reports Success.
            SharedMIDIManager.SendSysexIDRequestAndEditBufDumpRequest(
                // IDリクエストと引き続き送信するEditBufferDumpRequestのレスポンスを受信して設定する
                (DeviceInfo_t deviceInfo) =>
                {
                    // YS-731で期待するデバイスIDかを調査する。
                    bool isUACType = false;
                    // Example: with one target ID, a reply whose deviceID equals
                    // kTargetDeviceIDS[0] is accepted. Any other ID raises
                    // ConnectionChanged(false) and leaves the current handler and version string
                    // unchanged.
                    for (int i = 0; i < TARGET_DEVICE_NAME_NUMS; i++)
                    {
                        if (deviceInfo.deviceID == kTargetDeviceIDS[i])
                        {
                            isUACType = true;
                            break;
                        }
                    }

                    if (!isUACType)
                    {
                        ExecConnectionChanged(false);
                        return;
                    }

                    // Device固有のメッセージハンドラを差し込む
                    SetMIDIMessageHandler(deviceInfo.deviceID);

                    // バージョン情報のコードを設定
                    DeviceVersionString = deviceInfo.versionStr;

                    ExecConnectionChanged(true);
                },
                // 通信が完了したときの送信リクエストのコンプリートブロックを設定
                () =>
                {
                    #region SysexIDRequestAndEditBufDumpRequestまで必見
                    //デバイスに書き込み可能
                    CanCommunication = true;

                    if (ConnectComplete != null)
                    {
                        ConnectComplete(this, new ConnectCompleteEventArgs(ConnectEventStatus.Success));
                    }
                    #endregion
                },
                // なにかしらのエラーに対する処理を設定
                (ZMIDIReturn_t errorStatus) =>
                {
                    if (ConnectComplete != null)
                    {
                        ConnectComplete(this, new ConnectCompleteEventArgs(ConnectEventStatus.Failed));
                    }

                    // ConnectComplete(Failed) is raised for every error status, but the
                    // connection-error alert is skipped for WrongEndpointType and for the plain
                    // Error status.
                    if (errorStatus != ZMIDIReturn_t.ZMIDIReturnWrongEndpointType
                        && errorStatus != ZMIDIReturn_t.ZMIDIReturnError)
                    {
                        // 意図しない切断
                        Camel.Alert.Alert.ShowConnectionErrorOccurred();
                    }
                });
        }

        /// <summary>
        /// Fire-and-forget: both callbacks are null, so the outcome of the send is never reported.
        /// </summary>
        public static void SendParameterChange(Section section, byte channel, byte param, ushort value)
        {
            SharedMIDIManager.SendSysexParameterChange
                ((byte)section, channel, param, value, null, null);
        }

        /// <summary>
        /// With isStereo, the same parameter and value also go to channel + 1 as a second queued
        /// send. Example: channel 2 sends to channels 2 and 3; the byte cast wraps channel 255
        /// around to 0.
        /// </summary>
        public static void SendParameterChange(Section section, byte channel, byte param, ushort value, bool isStereo)
        {
            SharedMIDIManager.SendSysexParameterChange
                ((byte)section, channel, param, value, null, null);

            if (isStereo)
            {
                SharedMIDIManager.SendSysexParameterChange
                    ((byte)section, (byte)(channel + 1), param, value, null, null);
            }
        }

        /// <summary>
        /// メモリーから送信すべきパラメーターを送信
        /// </summary>
        public static void SendMemoryParameters()
        {
            // Builds one edit buffer from the values held in MixerParameter and sends it in a
            // single SendSysexEditBuffer call. It uses its own handler created for
            // ZM_DEVICE_ID_D268 rather than _messageHandler, so SetMIDIMessageHandler does not
            // affect this packet.
            CyvaVik.MIDIMessageHandler.MIDIMessageHandler_Windows handler = CyvaVik.MIDIMessageHandler.MIDIMessageHandlerFactory.CreateHandler(SysExConst.ZM_DEVICE_ID_D268);
            EditBuffer_t editsBuffer = handler.CreateEditBuffer();

            // Preamp units get different parameter sets by index: GAIN and LOCUT for units 0 to 7,
            // PHANTOM and HI_Z for units 0 and 1, GAIN_MARGIN for unit 0 only, and PHASE for every
            // unit. Example: unit 1 gets GAIN, LOCUT, PHANTOM, HI_Z and PHASE.
            for (int i = 0; i < MixerParameter.Instance.InputPreAmp.Units.Length; i++)
            {
                if (i < 8)//トラック
                {
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                            (Section.PREAMP, i, (byte)PrmPreAmp.GAIN,
                             MixerParameter.GetInputGain(i)));

                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                            (Section.PREAMP, i, (byte)PrmPreAmp.LOCUT,
                             MixerParameter.GetLocut(i)));
                }

                if (i < 2)//トラック
                {
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                            (Section.PREAMP, i, (byte)PrmPreAmp.PHANTOM,
                             MixerParameter.GetPhantom(i)));

                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                            (Section.PREAMP, i, (byte)PrmPreAmp.HI_Z,
                             MixerParameter.GetHiZ(i)));
                }

                if (i < 1)//トラック
                {
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                            (Section.PREAMP, i, (byte)PrmPreAmp.GAIN_MARGIN,
                             MixerParameter.GetGainMargin(i)));
                }

                handler.AppendEditBufferUnit
                    (ref editsBuffer, handler.CreateEditBufferUnit
                        (Section.PREAMP, i, (byte)PrmPreAmp.PHASE,
                         MixerParameter.GetInputPhase(i)));
            }

            // Each unit of each input-mixer output gets PAN, LEVEL, FXSEND1 (only on output 0,
            // which is INPUT_MAIN), MUTE after the solo override, and SOLO.
            for (byte i = 0; i < MixerParameter.Instance.Mixer.Input.Output.Length; i++)
            {
                // Outputs map to consecutive section numbers. Example: the third output, i = 2,
                // uses INPUT_MAIN + 2.
                Section section = (Section)((byte)Section.INPUT_MAIN + i);

                for (byte j = 0; j < MixerParameter.Instance.Mixer.Input.Output[i].MixerUnits.Length; j++)
                {
                    //Mixer Input

                    //パン
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, j,
                        (byte)PrmInput.PAN, MixerParameter.GetInputPan(section, j)));

                    //送出レベル
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, j,
                        (byte)PrmInput.LEVEL, MixerParameter.GetInputMixLevel(section, j)));

                    //EFXセンド
                    if (i < 1)
                    {
                        handler.AppendEditBufferUnit
                            (ref editsBuffer, handler.CreateEditBufferUnit
                            (section, j,
                            (byte)PrmInput.FXSEND1, MixerParameter.GetInputEfxSend(section, j)));
                    }

                    //ミュート
                    ushort muteValue = MixerParameter.GetMixerInputMute(section, j);
                    // MUTE goes out as 0 whenever both the mute value and the solo value are 1.
                    // In every other case the stored mute value is sent unchanged. Example: mute 1
                    // with solo 0 sends 1.
                    if (MixerParameter.GetMixerInputMute(section, j) == 1 && MixerParameter.GetMixerInputSolo(section, j) == 1)
                    {
                        //ソロ信号のみだったら消音にする。
                        muteValue = 0;
                    }
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, j,
                        (byte)PrmInput.MUTE, muteValue));

                    //ソロ
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, j,
                        (byte)PrmInput.SOLO, MixerParameter.GetMixerInputSolo(section, j)));


                }


            }


            // The playback mixer follows the input layout starting from PLAYBACK_MAIN and adds
            // PHASE for each unit; FXSEND1 again goes out only on output 0.
            for (byte i = 0; i < MixerParameter.Instance.Mixer.Playback.Output.Length; i++)
            {
                Section section = (Section)((byte)Section.PLAYBACK_MAIN + i);

                for (byte j = 0; j < MixerParameter.Instance.Mixer.Playback.Output[i].MixerUnits.Length; j++)
                {
                    //Mixer Playback

                    //パン
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, j,
                        (byte)PrmPlayback.PAN, MixerParameter.GetPlaybackPan(section, j)));

                    //送出レベル
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, j,
                        (byte)PrmPlayback.LEVEL, MixerParameter.GetPlaybackMixLevel(section, j)));

                    //EFXセンド
                    if (i < 1)
                    {
                        handler.AppendEditBufferUnit
                            (ref editsBuffer, handler.CreateEditBufferUnit
                            (section, j,
                            (byte)PrmPlayback.FXSEND1, MixerParameter.GetPlaybackEfxSend(section, j)));
                    }

                    //ミュート
                    ushort muteValue = MixerParameter.GetMixerPlaybackMute(section, j);
                    // Same override as for the input mixer: when both values are 1, MUTE is sent
                    // as 0.
                    if (MixerParameter.GetMixerPlaybackMute(section, j) == 1 && MixerParameter.GetMixerPlaybackSolo(section, j) == 1)
                    {
                        //ソロ信号のみだったら消音にする。
                        muteValue = 0;
                    }

                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, j,
                        (byte)PrmPlayback.MUTE, muteValue));

                    //ソロ
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, j,
                        (byte)PrmPlayback.SOLO, MixerParameter.GetMixerPlaybackSolo(section, j)));

                    //位相
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, j,
                        (byte)PrmPlayback.PHASE, MixerParameter.GetPlaybackPhase(section, j)));


                }

            }

            // Each master unit sends LEVEL, MUTE and FXRETURN1; LOOPBACK goes out for unit 0 only.
            for (int i = 0; i < MixerParameter.Instance.Master.Units.Length; i++)
            {

                //レベル
                handler.AppendEditBufferUnit
                    (ref editsBuffer, handler.CreateEditBufferUnit
                        (Section.MASTER, i, (byte)PrmMaster.LEVEL,
                         MixerParameter.GetMasterLevel(i)));

                //ミュート
                handler.AppendEditBufferUnit
                    (ref editsBuffer, handler.CreateEditBufferUnit
                        (Section.MASTER, i, (byte)PrmMaster.MUTE,
                         MixerParameter.GetMasterMute(i)));

                //エフェクトリターン
                handler.AppendEditBufferUnit
                    (ref editsBuffer, handler.CreateEditBufferUnit
                        (Section.MASTER, i, (byte)PrmMaster.FXRETURN1,
                         MixerParameter.GetEfxReturn(i)));

                if (i < 1)
                {
                    //ループバック
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                            (Section.MASTER, i, (byte)PrmMaster.LOOPBACK,
                             MixerParameter.GetLoopBack(i)));
                }
            }

            // Each send-effect unit contributes its TYPE and ONOFF values.
            for (int i = 0; i < MixerParameter.Instance.SendEffect.Units.Length; i++)
            {
                //種類
                handler.AppendEditBufferUnit
                    (ref editsBuffer, handler.CreateEditBufferUnit
                        (Section.EFX_SEND, i, (byte)PrmEfxSend.TYPE,
                         MixerParameter.GetSendEffectType(i)));

                //オン・オフ
                handler.AppendEditBufferUnit
                    (ref editsBuffer, handler.CreateEditBufferUnit
                        (Section.EFX_SEND, i, (byte)PrmEfxSend.ONOFF,
                         MixerParameter.GetSendEffectEnable(i)));
            }

            //電話に送る番地
            handler.AppendEditBufferUnit(ref editsBuffer, handler.CreateEditBufferUnit
                (Section.CONTROL, 0, (byte)PrmControl.PHONES2_SELECT, (ushort)MixerParameter.GetPhone2AssignedNumber()));

            // MIDI送信
            SharedMIDIManager.SendSysexEditBuffer(editsBuffer, null, null);
        }

        /// <summary>
        /// Sends one output index's mixer units, for both the input and playback mixers, in one
        /// edit buffer. Each half is added only when outputNo is below that mixer's output count;
        /// when it is below neither, an empty buffer is still sent. Unlike SendMemoryParameters it
        /// sends no FX send and applies no mute/solo override.
        /// </summary>
        public static void SendMixerSectionParameters(int outputNo)
        {
            CyvaVik.MIDIMessageHandler.MIDIMessageHandler_Windows handler = CyvaVik.MIDIMessageHandler.MIDIMessageHandlerFactory.CreateHandler(SysExConst.ZM_DEVICE_ID_D268);
            EditBuffer_t editsBuffer = handler.CreateEditBuffer();

            if (outputNo < MixerParameter.Instance.Mixer.Input.Output.Length)
            {
                // Example: outputNo 3 addresses INPUT_MAIN + 3 here and PLAYBACK_MAIN + 3 below.
                Section section = (Section)((byte)Section.INPUT_MAIN + (byte)outputNo);

                for (byte i = 0; i < MixerParameter.Instance.Mixer.Input.Output[outputNo].MixerUnits.Length; i++)
                {
                    //パン
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, i,
                        (byte)PrmInput.PAN, MixerParameter.GetInputPan(section, i)));

                    //送出レベル
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, i,
                        (byte)PrmInput.LEVEL, MixerParameter.GetInputMixLevel(section, i)));

                    //ミュート
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, i,
                        (byte)PrmInput.MUTE, MixerParameter.GetMixerInputMute(section, i)));

                    //ソロ
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, i,
                        (byte)PrmInput.SOLO, MixerParameter.GetMixerInputSolo(section, i)));


                }

            }

            if (outputNo < MixerParameter.Instance.Mixer.Playback.Output.Length)
            {
                Section section = (Section)((byte)Section.PLAYBACK_MAIN + (byte)outputNo);

                for (byte i = 0; i < MixerParameter.Instance.Mixer.Playback.Output[outputNo].MixerUnits.Length; i++)
                {
                    //パン
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, i,
                        (byte)PrmPlayback.PAN, MixerParameter.GetPlaybackPan(section, i)));

                    //送出レベル
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, i,
                        (byte)PrmPlayback.LEVEL, MixerParameter.GetPlaybackMixLevel(section, i)));

                    //ミュート
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, i,
                        (byte)PrmPlayback.MUTE, MixerParameter.GetMixerPlaybackMute(section, i)));

                    //ソロ
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, i,
                        (byte)PrmPlayback.SOLO, MixerParameter.GetMixerPlaybackSolo(section, i)));

                    //位相
                    handler.AppendEditBufferUnit
                        (ref editsBuffer, handler.CreateEditBufferUnit
                        (section, i,
                        (byte)PrmPlayback.PHASE, MixerParameter.GetPlaybackPhase(section, i)));


                }

            }

            // MIDI送信
            SharedMIDIManager.SendSysexEditBuffer(editsBuffer, null, null);
        }

        /// <summary>
        /// データバリデーションチェック
        /// </summary>
        /// <param name="editBufferUnit">確認するデータ</param>
        /// <returns>有効値</returns>
        public static ushort ValidatingParameterValue(EditBufferUnit_t editBufferUnit)
        {
            // Clamps on/off style parameters to 0 or 1 and returns every other value unchanged.
            // Example: PREAMP PHANTOM with 5 returns 1, while PREAMP GAIN with 5 returns 5. Units
            // in sections not listed here, such as CONTROL, come back as they were.
            ushort ret = editBufferUnit.paramValue;

            // The mixer checks cover ten consecutive sections from each base: INPUT_MAIN to
            // INPUT_ADAT78, and the same for playback.
            if (editBufferUnit.section == (byte)Section.PREAMP)
            {
                ret = ValidatingParameterValuePreamp((PrmPreAmp)editBufferUnit.paramNumber, ret);
            }
            else if (editBufferUnit.section >= (byte)Section.INPUT_MAIN && editBufferUnit.section <= (byte)Section.INPUT_ADAT78)
            {
                ret = ValidatingParameterValueInputMixer((PrmInput)editBufferUnit.paramNumber, ret);
            }
            else if (editBufferUnit.section >= (byte)Section.PLAYBACK_MAIN && editBufferUnit.section <= (byte)Section.PLAYBACK_ADAT78)
            {
                ret = ValidatingParameterValuePlaybackMixer((PrmPlayback)editBufferUnit.paramNumber, ret);
            }
            else if (editBufferUnit.section == (byte)Section.MASTER)
            {
                ret = ValidatingParameterValueMaster((PrmMaster)editBufferUnit.paramNumber, ret);
            }
            else if (editBufferUnit.section == (byte)Section.EFX_SEND)
            {
                ret = ValidatingParameterValueEfxSend((PrmEfxSend)editBufferUnit.paramNumber, ret);
            }

            return ret;
        }

        private static ushort ValidatingParameterValuePreamp(PrmPreAmp paramNumber, ushort value)
        {
            // The test depends on enum order: every PrmPreAmp member from LOCUT through PHANTOM,
            // plus HI_Z, is treated as a switch, so a member added inside that range would be
            // clamped too.
            if (paramNumber >= PrmPreAmp.LOCUT && paramNumber <= PrmPreAmp.PHANTOM
                || paramNumber == PrmPreAmp.HI_Z)
            {
                if (value != 0)
                {
                    return 1;
                }
            }

            return value;
        }

        private static ushort ValidatingParameterValueInputMixer(PrmInput paramNumber, ushort value)
        {
            // Every PrmInput member whose value is at most SOLO is clamped, so this rule depends
            // on the enum's member order.
            if (paramNumber <= PrmInput.SOLO)
            {
                if (value != 0)
                {
                    return 1;
                }
            }

            return value;
        }

        private static ushort ValidatingParameterValuePlaybackMixer(PrmPlayback paramNumber, ushort value)
        {
            // Members up to SOLO, plus PHASE, are clamped; all other playback parameters pass
            // through.
            if (paramNumber <= PrmPlayback.SOLO || paramNumber == PrmPlayback.PHASE)
            {
                if (value != 0)
                {
                    return 1;
                }
            }

            return value;
        }

        private static ushort ValidatingParameterValueMaster(PrmMaster paramNumber, ushort value)
        {
            // Members up to LOOPBACK are clamped; the rest pass through.
            if (paramNumber <= PrmMaster.LOOPBACK)
            {
                if (value != 0)
                {
                    return 1;
                }
            }

            return value;
        }

        private static ushort ValidatingParameterValueEfxSend(PrmEfxSend paramNumber, ushort value)
        {
            // Only ONOFF is clamped; TYPE and any other members pass through.
            if (paramNumber == PrmEfxSend.ONOFF)
            {
                if (value != 0)
                {
                    return 1;
                }
            }

            return value;
        }

        #region Method (Public)

        /// <summary>
        /// 対象ポート情報を格納したリストを更新するメソッド
        /// </summary>
        public List<DevicePortInfo> UpdateDevicePortList()
        {
            // Rebuilds the list of output/input port pairs that match the target names and returns
            // it. The same list object is cleared and refilled on each call, so a reference kept
            // from an earlier call changes as well.
            if (devicePortInfoList == null)
            {
                devicePortInfoList = new List<DevicePortInfo>();
            }
            else
            {
                devicePortInfoList.Clear();
            }

            for (int i = 0; i < TARGET_DEVICE_NAME_NUMS; i++)
            {
                for (int outNum = 0; outNum < GetMIDIOutPortNum(); outNum++)
                {
                    MidiOutCapsA pPortInfo = GetMIDIOutPortInformation(outNum);
                    if (pPortInfo.szPname.ToUpper().Contains(TARGET_DEVICE_NAMES_OUT_1[i]) && pPortInfo.szPname.ToUpper().Contains(TARGET_DEVICE_NAMES_OUT_2[i]))
                    {
                        for (int inNum = 0; inNum < GetMIDIInPortNum(); inNum++)
                        {
                            MidiInCapsA pInPortInfo = GetMIDIInPortInformation(inNum);
                            if (pInPortInfo.szPname.ToUpper().Contains(TARGET_DEVICE_NAMES_IN_1[i]) && pInPortInfo.szPname.ToUpper().Contains(TARGET_DEVICE_NAMES_IN_2[i]))
                            {
                                // 既ConnectedDevicesに存在するかチェック
                                bool alreadyExisted = false;
                                // A pair is skipped if its output index or its input index is
                                // already in the list, so each port appears in at most one entry.
                                // Example: matching outputs 1 and 4 with matching inputs 0 and 3
                                // give (1,0) and (4,3), while (1,3) and (4,0) are skipped.
                                foreach (var item in devicePortInfoList)
                                {
                                    if (item.OutputPortIndex == outNum || item.InputPortIndex == inNum)
                                    {
                                        alreadyExisted = true;
                                        break;
                                    }
                                }

                                // 必要なデバイスの出力と入力がそろっていれば、リストに設定します。
                                if (!alreadyExisted)
                                {
                                    DevicePortInfo devicePortInfo = new DevicePortInfo();
                                    devicePortInfo.Name = TARGET_DEVICE_MENU_NAMES[i];
                                    devicePortInfo.OutputPortIndex = outNum;
                                    devicePortInfo.InputPortIndex = inNum;

                                    devicePortInfoList.Add(devicePortInfo);
                                }
                            }
                        }
                    }
                }
            }

            return devicePortInfoList;
        }


        /// <summary>
        /// DevicePortInfo情報から接続済みかどうかを判定するメソッド
        /// </summary>
        /// <param name="info">DevicePortInfo情報</param>
        public bool IsConnecting(DevicePortInfo info)
        {
            // True only when both indexes of the pair are open on their handles.
            if (IsConnectingOutputPort(info.OutputPortIndex) && IsConnectingInputPort(info.InputPortIndex))
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// 指定のIndexへ接続を行う
        /// </summary>
        /// <param name="index">デバイスポートリストのIndex</param>
        public void ConnectAtIndex(int index)
        {
            // Connects to an entry from the most recent UpdateDevicePortList result, so index must
            // be valid for that list. CanCommunication is cleared and the current session
            // disconnected first; the input port is then opened before the output port, the
            // reverse of Connect.
            ZMIDIReturn_t ret = ZMIDIReturn_t.ZMIDIReturnComplete;

            //接続できなくしておく。
            CanCommunication = false;

            Disconnect();

            DevicePortInfo info = devicePortInfoList[index];
            ZMIDIReturn_t ret_Open_IN = OpenInputPort(info.InputPortIndex);
            ret = OpenOutputPort(info.OutputPortIndex);

            // Both opens must succeed. On failure ConnectComplete reports Failed, an alert is
            // shown, and the ID exchange is not started.
            if (ret_Open_IN != ZMIDIReturn_t.ZMIDIReturnComplete || ret != ZMIDIReturn_t.ZMIDIReturnComplete)
            {
                if (ConnectComplete != null)
                {
                    ConnectComplete(this, new ConnectCompleteEventArgs(ConnectEventStatus.Failed));
                }

                Camel.Alert.Alert.ShowFailedToConnectDevice();

                return;
            }


            SendIDReqAndEditBufReq();
        }

        #endregion

        #region Method (private)

        /// <summary>
        /// 起動時やデバイス差し込み時に行う接続処理
        /// </summary>
        private void ConnectProcess()
        {
            #region S0670_マッピング修正_UACmonitor に起因。

            //多重呼び出しを回避する
            if (connectSemaphore.WaitOne(0))
            {
                // WaitOne(0) does not block: if another ConnectProcess holds connectSemaphore,
                // this call does nothing at all. The holder releases it only at the end of this
                // body.
                bool isOutPortFind = false;
                bool isInPortFind = false;

                //まず出力と入力のポートがそろうかどうか。最大10秒間
                ZMIDIReturn_t ret_OpenOut = ZMIDIReturn_t.ZMIDIReturnError;
                ZMIDIReturn_t ret_OpenIn = ZMIDIReturn_t.ZMIDIReturnError;

                //目当てのデバイスが見つかるまで500msおきに探し出す。10回する。
                for (int timeOutCount = 0; timeOutCount < TIMEOUT_MAX_COUNT; timeOutCount++)
                {
                    // Output search: up to TIMEOUT_MAX_COUNT passes over all output ports, with a
                    // TIMEOUT_MILLISEC sleep after each pass that finds no name match. A match
                    // ends the search even if opening the port fails; isOutPortFind is then true
                    // while ret_OpenOut holds the failure.
                    var ports = GetMIDIOutPortNum();

                    for (int i = 0; i < ports; i++)
                    {
                        bool isBreak = false;

                        MidiOutCapsA pPortInfo = GetMIDIOutPortInformation(i);

                        for (int j = 0; j < TARGET_DEVICE_NAME_NUMS; j++)
                        {
                            if (pPortInfo.szPname.ToUpper().Contains(TARGET_DEVICE_NAMES_OUT_1[j]) && pPortInfo.szPname.ToUpper().Contains(TARGET_DEVICE_NAMES_OUT_2[j]))
                            {
                                ret_OpenOut = SharedMIDIManager.OpenOutputPort(i);
                                isBreak = true;
                                break;
                            }
                        }

                        if (isBreak)
                        {
                            isOutPortFind = true;
                            break;
                        }
                    }

                    if (isOutPortFind)
                    {
                        break;
                    }

                    Thread.Sleep(TIMEOUT_MILLISEC);//500ミリ秒スリープ
                }

                //目当てのデバイスが見つかるまで500msおきに探し出す。10回する。
                for (int timeOutCount = 0; timeOutCount < TIMEOUT_MAX_COUNT; timeOutCount++)
                {
                    // The input search starts only after the output search has ended, and it runs
                    // even when no output port was found, so a device that is fully absent takes
                    // about 10 seconds before the failure is reported.
                    var ins = GetMIDIInPortNum();

                    for (int i = 0; i < ins; i++)
                    {
                        bool isBreak = false;

                        MidiInCapsA pPortInfo = GetMIDIInPortInformation(i);

                        for (int j = 0; j < TARGET_DEVICE_NAME_NUMS; j++)
                        {
                            if (pPortInfo.szPname.ToUpper().Contains(TARGET_DEVICE_NAMES_IN_1[j]) && pPortInfo.szPname.ToUpper().Contains(TARGET_DEVICE_NAMES_IN_2[j]))
                            {
                                ret_OpenIn = SharedMIDIManager.OpenInputPort(i);
                                isBreak = true;
                                break;
                            }
                        }

                        if (isBreak)
                        {
                            isInPortFind = true;
                            break;
                        }
                    }

                    if (isInPortFind)
                    {
                        break;
                    }

                    Thread.Sleep(TIMEOUT_MILLISEC);//500ミリ秒スリープ
                }

                bool isConnect = false;
                if ((ret_OpenOut == ZMIDIReturn_t.ZMIDIReturnComplete) && (ret_OpenIn == ZMIDIReturn_t.ZMIDIReturnComplete))
                {
                    isConnect = true;
                }
                else
                {
                    SharedMIDIManager.Disconnect();
                }

                // isPortFound chooses between the two failure alerts: when either direction has no
                // matching name, ShowDeviceNotConnected is shown; when both names were found but
                // an open failed, ShowFailedToConnectDevice is shown.
                bool isPortFound = false;
                if (isInPortFind & isOutPortFind)
                {
                    isPortFound = true;
                }

                if (isConnect)
                {
                    SendIDReqAndEditBufReq();
                }
                else
                {
                    CanCommunication = false;

                    if (ConnectComplete != null)
                    {
                        ConnectComplete(this, new ConnectCompleteEventArgs(ConnectEventStatus.Failed));
                    }

                    if (!isPortFound)
                    {
                        //見つからなかったので、アラート
                        Alert.ShowDeviceNotConnected();
                    }
                    else if (!isConnect)
                    {
                        Alert.ShowFailedToConnectDevice();
                    }
                }

                // Released on both the success and failure paths. On success the ID exchange has
                // only been queued, so another ConnectProcess may start before that exchange
                // completes.
                connectSemaphore.Release();

            }

            #endregion
        }
        #endregion


        #region 各デリゲートイベント実行処理

        /// <summary>
        /// Invokes the handler synchronously on the calling thread and does nothing when no handler
        /// is set; ExecConnectionChanged below works the same way.
        /// </summary>
        private void ExecEnableDeviceMenu(bool isEnable)
        {
            if (EnableDeviceMenu != null)
            {
                EnableDeviceMenu(this, isEnable);
            }
        }

        private void ExecConnectionChanged(bool state)
        {
            if (ConnectionChanged != null)
            {
                ConnectionChanged(this, new ConnectionChangedEventArgs(state));
            }
        }
        #endregion

        /// <summary>
        /// 接続しているデバイスの数
        /// </summary>
        /// <remarks>
        /// 追加等の変更は<see cref="ModifyConnectDeviceNum"/> を参照。
        /// </remarks>
        private int numberOfConnectedDevices;

        /// <summary>
        /// A public field rather than an event. It receives false while a connection attempt is
        /// pending and true when the device menu may be used again.
        /// </summary>
        public EnableDeviceMenuDelegate EnableDeviceMenu;

        private Semaphore connectSemaphore;

        #region デリゲ＾ト
        public delegate void ReceiveDeviceInfoDelegate(DeviceInfo_t info);

        public delegate void ReceiveEditBufferDelegate(EditBuffer_t editBuffer);

        public delegate void ReceiveGlobalSettingDelegate(GlobalSetting_t globalSetting);

        public delegate void ReceiveParamChangeDelegate(EditBufferUnit_t editBufferUnit);

        /// <summary>
        /// Serves as the completion callback type and is also the target that the async senders
        /// pass directly to Dispatcher.BeginInvoke through _asyncCompletionBlock.
        /// </summary>
        public delegate void ReceiveCompletionDelegate();

        /// <summary>
        /// Receives the non-Complete status returned by a send or by the main process run in
        /// ExclusiveProcessControl.
        /// </summary>
        public delegate void ReceiveErrorDelegate(ZMIDIReturn_t errorStatus);

        public delegate void MIDICompletionDelegate();

        /// <summary>
        /// ReceiveMessageDelegate, ProcessExclusiveResultDelegate and SendResultDelegate wrap the
        /// lambdas posted to the dispatcher, because BeginInvoke takes a Delegate and a lambda
        /// needs a concrete delegate type to convert to one.
        /// </summary>
        public delegate void ReceiveMessageDelegate();

        public delegate void ProcessExclusiveResultDelegate();

        /// <summary>
        /// The return type of the work run by ExclusiveProcessControl: Complete selects the
        /// completion callback, and any other status selects error.
        /// </summary>
        public delegate ZMIDIReturn_t MainProcessDelegate();

        public delegate void SendResultDelegate();

        #endregion

        #endregion
    }


}
