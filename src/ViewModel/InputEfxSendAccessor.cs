/*
 * Gives indexed read and write access to each input channel's effect send in MixerParameter,
 * converting between the stored Q8_6 ushort and a double.
 */
using Camel.Converter;
using Camel.DataManagement.D268;

namespace Camel.ViewModel
{
    public class InputEfxSendAccessor
    {
        public double this[int ch]
        {
            get
            {
                // Above 96000 Hz channels from 12, and above 48000 Hz channels from 14, read as a
                // fixed -127.0 without touching storage.
                if (ch > 11 && MixerParameter.GetSampleRate() > 96000) return -127.0;
                else if (ch > 13 && MixerParameter.GetSampleRate() > 48000) return -127.0;
                else
                {
                    return DataConverter.ConvertQ8_6ToDouble(MixerParameter.GetInputEfxSend(ch));
                }
            }
            set
            {
                ushort d = DataConverter.ConvertDoubleToQ8_6(value);
                MixerParameter.SetInputEfxSend(ch, d);
                if (ch == Constants.ChannelSPDIF) MixerParameter.SetInputEfxSend(ch + 1, d);
            }
        }
    }
}
