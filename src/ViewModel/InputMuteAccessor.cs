/*
 * Presents each input channel's effective mute: while any solo is set, the state comes from the
 * solo flags instead of the stored mute.
 */
using Camel.Converter;
using Camel.DataManagement.D268;

namespace Camel.ViewModel
{
    public class InputMuteAccessor
    {
        public bool this[int ch]
        {
            get 
            {
                // Example: with input solo flags set and only channel 3 soloed, channel 3 reads
                // unmuted and every other input reads muted. A solo on playback alone makes every
                // input read as muted.
                if (MixerParameter.GetMixerInputSoloFlags() > 0) return MixerParameter.GetMixerInputSolo(ch) == 0 ? true : false;
                else if (MixerParameter.GetMixerPlaybackSoloFlags() > 0) return true;
                else
                {
                    return DataConverter.ConvertUshortToBool(MixerParameter.GetMixerInputMute(ch));
                }
            }
            set 
            {
                ushort d = DataConverter.ConvertBoolToUshort(value);
                MixerParameter.SetMixerInputMute(ch, d);
                if (ch == Constants.ChannelSPDIF) MixerParameter.SetMixerInputMute(ch + 1, d);
            }
        }
    }
}
