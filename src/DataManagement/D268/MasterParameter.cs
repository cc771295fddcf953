/*
 * Master output settings: a loop-back flag plus ten per-output units, each holding an effect
 * return, a mute and a level. The classes use the same default, copy, Reset and CopyFrom pattern
 * as the other parameter classes. The default constructor fixes the unit count at ten. The copy
 * constructor and CopyFrom size and loop by the source array, and Reset loops over the object's
 * own array.
 */
namespace Camel.DataManagement.D268
{
    [System.Xml.Serialization.XmlRootAttribute("Channel", Namespace = "")]
    public class MasterParameterUnit
    {
        /// <summary>
        /// EfxReturn
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public ushort EfxReturn { get; set; }

        /// <summary>
        /// Mute
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public ushort Mute { get; set; }

        /// <summary>
        /// Level
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public ushort Level { get; set; }

        /// <summary>
        /// The constructor and Reset set identical defaults, so a change to one must be mirrored in
        /// the other.
        /// </summary>
        public MasterParameterUnit()
        {
            this.EfxReturn = 8256;
            this.Mute = 0;
            this.Level = 8256;
        }

        public MasterParameterUnit(MasterParameterUnit param)
        {
            this.CopyFrom(param);
        }

        public void Reset()
        {
            this.EfxReturn = 8256;
            this.Mute = 0;
            this.Level = 8256;
        }

        public void CopyFrom(MasterParameterUnit param)
        {
            this.EfxReturn = param.EfxReturn;
            this.Mute = param.Mute;
            this.Level = param.Level;
        }
    }

    [System.Xml.Serialization.XmlRootAttribute("Master", Namespace = "")]
    public class MasterParameter
    {
        /// <summary>
        /// Loop Back
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public ushort LoopBack { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Output")]
        public MasterParameterUnit[] Units { get; set; }

        public MasterParameter()
        {
            this.LoopBack = 0; //OFF

            Units = new MasterParameterUnit[10];
            for (int i = 0; i < 10; i++)
            {
                Units[i] = new MasterParameterUnit();
            }
        }

        public MasterParameter(MasterParameter param)
        {
            this.LoopBack = param.LoopBack;
            // The copy is sized to the source, so a deserialized array with a different count is
            // kept as it is.
            this.Units = new MasterParameterUnit[param.Units.Length];
            for (int i = 0; i < param.Units.Length; i++)
            {
                this.Units[i] = new MasterParameterUnit(param.Units[i]);
            }
        }

        public void Reset()
        {
            this.LoopBack = 0;
            for (int i = 0; i < Units.Length; i++)
            {
                this.Units[i].Reset();
            }
        }

        public void CopyFrom(MasterParameter param)
        {
            this.LoopBack = param.LoopBack;
            // Loops over the source's length; if the destination has fewer units, this throws
            // IndexOutOfRangeException.
            for (int i = 0; i < param.Units.Length; i++)
            {
                this.Units[i].CopyFrom(param.Units[i]);
            }
        }

    }
}
