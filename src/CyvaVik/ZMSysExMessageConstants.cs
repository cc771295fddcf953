using System;

namespace CyvaVik
{
    /// <summary>
    /// System Exclusiveの種類
    /// </summary>
    public enum SysExType_t
    {
        SYS_EX_TYPE_NORMAL,     // 独自フォーマット
        SYS_EX_TYPE_UNIV_NON_RT,
        SYS_EX_TYPE_UNKNOWN
    }

    public enum UnivSysExSubID_t : byte
    {
        /// <summary>
        /// 0x06 is the universal non-real-time General Information sub-ID, and 0x01 and 0x02 are
        /// its identity request and reply.
        /// </summary>
        UNIV_SYS_EX_UNKNOWN = 0xFF,
        UNIV_SYS_EX_SUB_ID_ID_REQUEST = 0x01,
        UNIV_SYS_EX_SUB_ID_ID_REPLY = 0x02,
        UNIV_SYS_EX_SUB_ID_ID_GENERAL_INFO = 0x06
    }

    /// <summary>
    /// Vendor-Specific SysEx のSubID関連
    /// </summary>
    public enum FunctionCode_t : byte
    {
        // 未知/不正のFunctionCode
        FUNC_CODE_EX_UNKNOWN = 0xFF,
        // Edit Buffer Data Dump系コード
        FUNC_CODE_EDIT_BUF_DUMP = 0x28,
        /// <summary>
        /// The request code is the dump code plus one.
        /// </summary>
        FUNC_CODE_EDIT_BUF_DUMP_REQ = 0x29,
        // Global Setting Data Dump系コード
        FUNC_CODE_GLOBAL_SETTING_DUMP = 0x2A,
        // parameter change
        FUNC_CODE_PARAM_CHANGE = 0x31
    }

    // SysExで送受信するメッセージの種類
    public enum SysExMessageType_t
    {
        SYSEX_ID_REQUEST,
        SYSEX_EDIT_BUF_DUMP_REQ,
        SYSEX_PARAM_CHANGE,
    }

    // SysEx関連のマクロ
    public static class SysExConst
    {
        // SYSEXの種類
        public const byte SYS_EX_STATUS = 0xF0;        // ベンダー別システムエクスクルーシブ
        /// <summary>
        /// 0xF0 opens and EOX (0xF7) closes every system-exclusive message. 0x7E marks a universal
        /// non-real-time message.
        /// </summary>
        public const byte UNIV_SYS_EX_HEADER = 0x7E;   // ユニバーサルSysEx header
        public const byte MANUFACTURE_ID = 0x52;
        public const byte ZM_DEVICE_ID_D268 = 0x6C;    // デバイスID
        public const byte EOX = 0xF7;
    }


    
    
}
