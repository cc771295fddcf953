/*
 * Preamp settings for XML save and load: one gain-margin value, two phantom-power switches, and 18
 * per-channel units holding gain, Hi-Z, low cut and phase. Both classes follow the same pattern.
 * The parameterless constructor builds defaults, the copy constructor builds a separate object
 * graph, Reset restores defaults in place, and CopyFrom overwrites in place while keeping the
 * existing arrays and unit objects. AutoGain is excluded from XML and from copying.
 */
using System.Linq;

namespace Camel.DataManagement.D268
{
    /// <summary>
    /// The XML element names Hi-Z and PhaseReverse differ from the property names; changing those
    /// strings means files written with the old names no longer fill these properties.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("Unit", Namespace = "")]
    public class InputPreAmpParamaterUnit
    {
        /// <summary>
        /// Gain
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public ushort Gain { get; set; }

        /// <summary>
        /// Hi-Z
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Hi-Z")]
        public ushort HiZ { get; set; }

        /// <summary>
        /// Locut
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public ushort Locut { get; set; }

        /// <summary>
        /// InputPreAmpParamater Phase SW
        /// Phase=BadCase
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("PhaseReverse")]
        public ushort Phase { get; set; }

        /// <summary>
        /// AutoGain
        /// 昔ドライバ上にあった機能　ファイラには必要ない
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ushort AutoGain { get; set; }

        /// <summary>
        /// XmlSerializer needs a parameterless constructor; this one calls Reset, so every field
        /// starts at 0.
        /// </summary>
        public InputPreAmpParamaterUnit()
        {
            Reset();
        }

        /// <summary>
        /// CopyFrom does not touch AutoGain, so the copy sets it to 0 explicitly; param must not be
        /// null.
        /// </summary>
        public InputPreAmpParamaterUnit(InputPreAmpParamaterUnit param)
        {
            CopyFrom(param);
            AutoGain = 0;
        }

        public void Reset()
        {
            this.Gain = 0; //OFF
            this.HiZ = 0; //OFF
            this.Locut = 0; //OFF
            this.Phase = 0; //OFF
            this.AutoGain = 0; //OFF
        }

        /// <summary>
        /// Copies the four serialized settings and leaves AutoGain as it was.
        /// </summary>
        public void CopyFrom(InputPreAmpParamaterUnit param)
        {
            this.Gain = param.Gain;
            this.HiZ = param.HiZ;
            this.Locut = param.Locut;
            this.Phase = param.Phase;
        }
    }
    [System.Xml.Serialization.XmlRootAttribute("InputPreAmp", Namespace = "")]
    public class InputPreAmpParamater
    {
        /// <summary>
        /// GainMargin
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public ushort GainMargin { get; set; }

        /// <summary>
        /// Phantom ON/OFF
        /// 
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public ushort[] Phantom { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Channel")]
        public InputPreAmpParamaterUnit[] Units { get; set; }

        public InputPreAmpParamater()
        {
            // The default gain margin is 1, the same value Reset uses, so the two must be kept in
            // step.
            this.GainMargin = 1; //Lo Gain
            this.Phantom = Enumerable.Repeat<ushort>(0, 2).ToArray(); // 2要素、0:OFF

            Units = new InputPreAmpParamaterUnit[18];
            for (int i = 0; i < 18; i++)
            {
                Units[i] = new InputPreAmpParamaterUnit();
            }
        }

        public InputPreAmpParamater(InputPreAmpParamater param)
        {
            this.GainMargin = param.GainMargin;
            // Reads exactly two phantom entries and 18 units; a source with fewer throws
            // IndexOutOfRangeException, and extra entries are ignored.
            this.Phantom = new ushort[] { param.Phantom[0], param.Phantom[1] };

            Units = new InputPreAmpParamaterUnit[18];
            for (int i = 0; i < 18; i++)
            {
                Units[i] = new InputPreAmpParamaterUnit(param.Units[i]);
            }
        }

        public void Reset()
        {
            this.GainMargin = 1;
            this.Phantom[0] = 0;
            this.Phantom[1] = 0;

            for (int i = 0; i < 18; i++)
            {
                Units[i].Reset();
            }
        }

        /// <summary>
        /// Writes into the existing arrays and units, so references to Phantom or Units held
        /// elsewhere stay valid; both sides need at least 2 phantom entries and 18 units.
        /// </summary>
        public void CopyFrom(InputPreAmpParamater param)
        {
            this.GainMargin = param.GainMargin;
            this.Phantom[0] = param.Phantom[0];
            this.Phantom[1] = param.Phantom[1];
            for (int i = 0; i < 18; i++)
            {
                Units[i].CopyFrom(param.Units[i]);
            }
        }
    }
}
