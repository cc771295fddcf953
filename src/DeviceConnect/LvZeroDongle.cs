using System.Collections.Generic;
using CyvaVik;

namespace Camel.DeviceConnect
{
    /// <summary>
    /// 対象デバイスの接続状況をMIDIポートから調べる。
    /// </summary>
    public static class LvZeroDongle
    {
        /// <summary>
        /// Returns how many target devices are present: each output/input port pair that
        /// MIDIManager matches by its device name tables is one device. existed has one slot per
        /// target; there is one target, so its slot says whether any pair was found.
        /// </summary>
        public static int CheckDeviceExisted(bool[] existed)
        {
            List<DevicePortInfo> devices = MIDIManager.SharedMIDIManager.UpdateDevicePortList();
            existed[0] = devices.Count > 0;

            return devices.Count;
        }
    }
}
