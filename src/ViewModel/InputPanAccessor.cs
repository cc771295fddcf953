/*
 * Reads and writes each input channel's pan in MixerParameter as a double. High channels at high
 * sample rates read as a fixed 50.0, and writes to SPDIF also go to its pair.
 */
using Camel.DataManagement.D268;

namespace Camel.ViewModel
{
    public class InputPanAccessor
    {
        public double this[int ch]
        {
            get 
            {
                if (ch > 11 && MixerParameter.GetSampleRate() > 96000) return 50.0;
                else if (ch > 13 && MixerParameter.GetSampleRate() > 48000) return 50.0;
                else
                {
                    return MixerParameter.GetInputPan(ch); 
                }
            }
            set 
            {
                // The cast drops any fraction, so 49.8 is stored as 49.
                MixerParameter.SetInputPan(ch, (ushort)value);
                if (ch == Constants.ChannelSPDIF) MixerParameter.SetInputPan(ch + 1, (ushort)value);
            }
        }
    }
}
