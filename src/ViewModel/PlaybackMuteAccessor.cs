/*
 * Presents each playback channel's effective mute, mirroring the input version with the mixers
 * swapped. Playback solo flags take priority, and an input solo alone reads every playback channel
 * as muted.
 */
using Camel.Converter;
using Camel.DataManagement.D268;

namespace Camel.ViewModel
{
    public class PlaybackMuteAccessor
    {
        public bool this[int ch]
        {
            get
            {
                if (MixerParameter.GetMixerPlaybackSoloFlags() > 0) return MixerParameter.GetMixerPlaybackSolo(ch) == 0 ? true : false;
                else if (MixerParameter.GetMixerInputSoloFlags() > 0) return true;
                else
                {
                    return DataConverter.ConvertUshortToBool(MixerParameter.GetMixerPlaybackMute(ch));
                }
            }
            set 
            {
                MixerParameter.SetMixerPlaybackMute(ch, DataConverter.ConvertBoolToUshort(value));
            }
        }
    }
}
