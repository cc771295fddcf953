/*
 * Reads and writes each playback channel's effect send as a double through the Q8_6 converters.
 * Cutoffs are two channels higher than on the input side, and writes touch one channel only.
 */
using Camel.Converter;
using Camel.DataManagement.D268;

namespace Camel.ViewModel
{
    public class PlaybackEfxSendAccessor
    {
        public double this[int ch]
        {
            get
            {
                if (ch > 13 && MixerParameter.GetSampleRate() > 96000) return -127.0;
                else if (ch > 15 && MixerParameter.GetSampleRate() > 48000) return -127.0;
                else
                {
                    return DataConverter.ConvertQ8_6ToDouble(MixerParameter.GetPlaybackEfxSend(ch));
                }
            }
            set
            {
                MixerParameter.SetPlaybackEfxSend(ch, DataConverter.ConvertDoubleToQ8_6(value));
            }
        }
    }
}
