/*
 * Creates a new SysEx message handler bound to the given device ID on each call, with nothing
 * cached.
 */
namespace CyvaVik.MIDIMessageHandler
{
    /// <summary>
    /// デバイスIDに応じたメッセージハンドラを作成する。
    /// </summary>
    public static class MIDIMessageHandlerFactory
    {
        public static MIDIMessageHandler_Windows CreateHandler(byte deviceID)
        {
            return new MIDIMessageHandler_Windows(deviceID);
        }
    }
}
