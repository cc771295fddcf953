/*
 * Converts each playback channel's stored solo ushort to a bool and back, writing only the given
 * channel.
 */
using Camel.Converter;
using Camel.DataManagement.D268;

namespace Camel.ViewModel
{
    public class PlaybackSoloAccessor
    {
        public bool this[int ch]
        {
            get
            {
                return DataConverter.ConvertUshortToBool(MixerParameter.GetMixerPlaybackSolo(ch));
            }
            set
            {
                MixerParameter.SetMixerPlaybackSolo(ch, DataConverter.ConvertBoolToUshort(value));
            }
        }
    }
}
