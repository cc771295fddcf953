/*
 * Reads and writes each input channel's mix level in MixerParameter as a double through
 * DataConverter's Q8_6 routines. Writing the SPDIF channel also writes the channel after it.
 */
using Camel.Converter;
using Camel.DataManagement.D268;

namespace Camel.ViewModel
{
    public class InputMixLevelAccessor
    {
        public double this[int ch]
        {
            get 
            {
                // Above 96000 Hz channels from 12, and above 48000 Hz channels from 14, read as a
                // fixed 0.0 rather than from storage.
                if (ch > 11 && MixerParameter.GetSampleRate() > 96000) return 0.0;
                else if (ch > 13 && MixerParameter.GetSampleRate() > 48000) return 0.0;
                else
                {
                    return DataConverter.ConvertQ8_6ToDouble(MixerParameter.GetInputMixLevel(ch));
                }
                
            }
            set 
            {
                ushort d = DataConverter.ConvertDoubleToQ8_6(value);
                MixerParameter.SetInputMixLevel(ch, d);
                if (ch == Constants.ChannelSPDIF) MixerParameter.SetInputMixLevel(ch + 1, d);
            }
        }
    }
}
