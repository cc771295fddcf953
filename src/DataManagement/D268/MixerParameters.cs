/*
 * Wraps a fixed array of three MixerParameter entries, serialized as repeated Memory elements,
 * with deep-copy and in-place copy helpers.
 */
using System;

namespace Camel.DataManagement.D268
{
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "")]
    public class MixerParameters
    {
        /// <summary>
        /// Preampとしては不要だが、Mixerとして外部に公開する作りなので、DefaultParamSettingsと合わせるためにアレイにしておく
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public MixerParameter[] Memory { get; set; }

        public MixerParameters()
        {
            Memory = new MixerParameter[3];
            for (int i = 0; i < 3; i++)
            {
                Memory[i] = new MixerParameter();
            }
        }

        public MixerParameters(MixerParameters param)
        {
            Memory = new MixerParameter[3];
            for (int i = 0; i < 3; i++)
            {
                // The copy constructor always builds three entries and needs a source with at
                // least three.
                Memory[i] = new MixerParameter(param.Memory[i]);
            }
        }

        public void CopyFrom(MixerParameters param)
        {
            // Loops over the source's length, so the destination must hold at least as many
            // entries.
            for (int i = 0; i < param.Memory.Length; i++)
            {
                Memory[i].CopyFrom(param.Memory[i]);
            }
        }
    }
}
