/*
 * Maps each input channel's stored solo ushort to a bool and back, with no sample-rate cutoff.
 * Setting the SPDIF channel also sets the channel after it.
 */
using Camel.Converter;
using Camel.DataManagement.D268;

namespace Camel.ViewModel
{
    public class InputSoloAccessor
    {
        public bool this[int ch]
        {
            get
            {
                return DataConverter.ConvertUshortToBool(MixerParameter.GetMixerInputSolo(ch));
            }
            set
            {
                ushort d = DataConverter.ConvertBoolToUshort(value);
                MixerParameter.SetMixerInputSolo(ch, d);
                if(ch==Constants.ChannelSPDIF) MixerParameter.SetMixerInputSolo(ch+1, d);
            }
        }
    }
}
