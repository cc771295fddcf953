/*
 * Shared enums and structs: the ten mixer outputs, blink states, register panel states,
 * update-window kinds and alert kinds. There are also two structs that carry update-check data and
 * web request state.
 */
using System.Net;
using System.IO;
using System.Windows;

namespace Camel
{
    /// <summary>
    /// D268 Demo3のMixerSectionEnum.hに対応
    /// </summary>
    public enum MixerSection
    {
        /// <summary>
        /// Implicit numbering runs from MainOut = 0 to ADAT78 = 9, so the order of members defines
        /// each output's index.
        /// </summary>
        MainOut,     // メインアウト
        LineOut12,   // ラインアウト12
        LineOut34,   // ラインアウト34
        LineOut56,   // ラインアウト56
        LineOut78,   // ラインアウト78
        SPDIF,       // SPDIF
        ADAT12,      // ADAT12
        ADAT34,      // ADAT34
        ADAT56,      // ADAT56
        ADAT78,      // ADAT78
    }

    /// <summary>
    /// Stop is 0 and is therefore the default value.
    /// </summary>
    public enum BlinkState:ushort
    {
        Stop,
        Low,
        High
    }

    /// <summary>
    /// state RegisterWindow
    /// </summary>
    public enum PanelState { Default, OpenPreAmp, OpenComputer, FullOpen };

    public enum UpdateWindowType { Application, Firmware };

    public struct UpdateCheckerData
    {
        public string version;
        public string recvVersion;
        public string url;
        public byte[] recvData;
    }

    /// <summary>
    /// Groups a request with its response, read buffer and stream, so one object can carry the
    /// whole exchange.
    /// </summary>
    public struct RequestComposite
    {
        public string version;
        public string url;
        public WebRequest request;
        public WebResponse response;
        public byte[] buffer;
        public MemoryStream bufStream;
    }

    public enum AlertWindowType
    {
        FactoryReset,
        Upsampling,
        Effect
    }
}
