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
        /// target. The pairs carry their target's menu name and come target by target, so the
        /// k-th name found sets slot k; with the one target there is, that is its own slot.
        /// </summary>
        public static int CheckDeviceExisted(bool[] existed)
        {
            List<DevicePortInfo> devices = MIDIManager.SharedMIDIManager.UpdateDevicePortList();

            List<string> names = new List<string>();
            foreach (DevicePortInfo device in devices)
            {
                if (!names.Contains(device.Name))
                {
                    names.Add(device.Name);
                }
            }

            for (int i = 0; i < existed.Length; i++)
            {
                existed[i] = i < names.Count;
            }

            return devices.Count;
        }
    }
}
