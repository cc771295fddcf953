/*
 * Maps each channel's stored playback phase to a bool indexer, converting through DataConverter on
 * every read and write.
 */
using Camel.Converter;
using Camel.DataManagement.D268;

namespace Camel.ViewModel
{
    public class PlaybackPhaseAccessor
    {
        public bool this[int ch]
        {
            get
            {
                return DataConverter.ConvertUshortToBool(MixerParameter.GetPlaybackPhase(ch));
            }

            set
            {
                MixerParameter.SetPlaybackPhase(ch, DataConverter.ConvertBoolToUshort(value));
            }
        }
    }
}
