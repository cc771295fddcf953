/*
 * Reads and writes each playback channel's mix level as a double through the Q8_6 converters.
 * Above 96000 Hz channels from 14, and above 48000 Hz channels from 16, read as a fixed 0.0.
 */
using Camel.Converter;
using Camel.DataManagement.D268;

namespace Camel.ViewModel
{
    public class PlaybackMixLevelAccessor
    {
        public double this[int ch]
        {
            get 
            {
                if (ch > 13 && MixerParameter.GetSampleRate() > 96000) return 0.0;
                else if (ch > 15 && MixerParameter.GetSampleRate() > 48000) return 0.0;
                else
                {
                    return DataConverter.ConvertQ8_6ToDouble(MixerParameter.GetPlaybackMixLevel(ch));
                }
            }
            set
            {
                MixerParameter.SetPlaybackMixLevel(ch, DataConverter.ConvertDoubleToQ8_6(value));
            }
        }
    }
}
