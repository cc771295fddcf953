/*
 * Send-effect settings as an array of SendEffectParameterUnit, holding one unit by default, with
 * copy, Reset and CopyFrom helpers.
 */
namespace Camel.DataManagement.D268
{
    [System.Xml.Serialization.XmlRootAttribute("SendEffect", Namespace = "")]
    public class SendEffectParameter
    {
        //chは製品仕様がステレオ8chなのでアレイにする必要はないが、他と共通化

        /// <summary>
        /// EFX有効設定
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Channel")]
        public SendEffectParameterUnit[] Units { get; set; }

        public SendEffectParameter()
        {
            this.Units = new SendEffectParameterUnit[1];
            Units[0] = new SendEffectParameterUnit();
        }

        public SendEffectParameter(SendEffectParameter param)
        {
            // The copy is sized to the source's unit count rather than the default single unit.
            this.Units = new SendEffectParameterUnit[param.Units.Length];
            for (int i = 0; i < param.Units.Length; i++)
            {
                this.Units[i] = new SendEffectParameterUnit(param.Units[i]);
            }
        }

        public void Reset()
        {
            for (int i = 0; i < Units.Length; i++)
            {
                this.Units[i].Reset();
            }
        }

        public void CopyFrom(SendEffectParameter param)
        {
            // Loops over the source's units; if the destination has fewer, this throws
            // IndexOutOfRangeException.
            for (int i = 0; i < param.Units.Length; i++)
            {
                this.Units[i].CopyFrom(param.Units[i]);
            }
        }
    }
}
