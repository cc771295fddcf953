/*
 * Reads and writes each playback channel's pan as a double. The setter's ushort cast drops
 * fractions, and channels cut off by the sample rate read as a fixed 50.0.
 */
using Camel.DataManagement.D268;

namespace Camel.ViewModel
{
    public class PlaybackPanAccessor
    {
        public double this[int ch]
        {
            get 
            {
                if (ch > 13 && MixerParameter.GetSampleRate() > 96000) return 50.0;
                else if (ch > 15 && MixerParameter.GetSampleRate() > 48000) return 50.0;
                else
                {
                    return MixerParameter.GetPlaybackPan(ch);
                }
            }
            set
            {
                MixerParameter.SetPlaybackPan(ch, (ushort)value);
            }
        }
    }
}
