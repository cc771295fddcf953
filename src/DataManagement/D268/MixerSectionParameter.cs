/*
 * Mixer routing settings. Each of two source groups (hardware inputs and playback) has ten
 * outputs, and each output holds one unit per channel: phase, effect send, pan, mute, solo and
 * level. MixerSectionOutput also keeps a private solo bitmask in which bit n is set when unit n
 * has a non-zero Solo. The copy constructor and CopyFrom rebuild the mask, Reset clears it, and
 * SetSoloFlag edits it. The mask is a private field, so XML does not carry it: an object loaded by
 * XmlSerializer starts with the mask at 0 until CopyFrom or SetSoloFlag runs.
 */
namespace Camel.DataManagement.D268
{
    [System.Xml.Serialization.XmlRootAttribute("unit", Namespace = "")]
    public class MixerSectionParamaterUnit
    {
        /// <summary>
        /// phase
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public ushort Phase { get; set; }

        /// <summary>
        /// efx sends
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public ushort EfxSend { get; set; }

        /// <summary>
        /// pan
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public ushort Pan { get; set; }

        /// <summary>
        /// mute
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public ushort Mute { get; set; }

        /// <summary>
        /// solo
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public ushort Solo { get; set; }

        /// <summary>
        /// level
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Level")]
        public ushort MixLevel { get; set; }

        /// <summary>
        /// Calls Reset, so a new unit starts with pan 50, effect send 8256 and every other field at
        /// 0.
        /// </summary>
        public MixerSectionParamaterUnit()
        {
            Reset();
        }

        public MixerSectionParamaterUnit(MixerSectionParamaterUnit param)
        {
            CopyFrom(param);
        }

        public void Reset()
        {
            this.Phase = 0; //normal.OFF
            this.EfxSend = 8256; //Minimum
            this.Pan = 50; //Center
            this.Mute = 0; //OFF
            this.Solo = 0; //OFF
            this.MixLevel = 0;
        }

        public void CopyFrom(MixerSectionParamaterUnit param)
        {
            this.Phase = param.Phase;
            this.EfxSend = param.EfxSend;
            this.Pan = param.Pan;
            this.Mute = param.Mute;
            this.Solo = param.Solo;
            this.MixLevel = param.MixLevel;
        }

    }

    [System.Xml.Serialization.XmlRootAttribute("Output", Namespace = "")]
    public class MixerSectionOutput
    {
        /// <summary>
        /// chのソロ設定
        /// </summary>
        private uint soloFlags;

        /// <summary>
        /// mix setting par ch
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Channel")]
        public MixerSectionParamaterUnit[] MixerUnits { get; set; }

        /// <summary>
        /// Leaves MixerUnits null for XmlSerializer to fill, which is why Reset checks for null.
        /// </summary>
        public MixerSectionOutput()
        {
            soloFlags = 0;
        }

        public MixerSectionOutput(int numberOfUnits)
        {
            soloFlags = 0;
            this.MixerUnits = new MixerSectionParamaterUnit[numberOfUnits];
            for (int i = 0; i < numberOfUnits; i++)
            {
                MixerUnits[i] = new MixerSectionParamaterUnit();
            }
        }

        public MixerSectionOutput(MixerSectionOutput param)
        {
            this.MixerUnits = new MixerSectionParamaterUnit[param.MixerUnits.Length];
            for (int i = 0; i < param.MixerUnits.Length; i++)
            {
                this.MixerUnits[i] = new MixerSectionParamaterUnit(param.MixerUnits[i]);
                // The solo mask is rebuilt from the copied units, so it matches their Solo values.
                this.SetSoloFlag(i, this.MixerUnits[i].Solo);
            }
        }

        public void Reset()
        {
            if (MixerUnits == null)
            {
                return;
            }

            for (int i = 0; i < MixerUnits.Length; i++)
            {
                this.MixerUnits[i].Reset();
            }
            // Every unit's Solo is now 0, so clearing the whole mask keeps it consistent.
            soloFlags = 0;
        }

        public void CopyFrom(MixerSectionOutput param)
        {
            for (int i = 0; i < param.MixerUnits.Length; i++)
            {
                this.MixerUnits[i].CopyFrom(param.MixerUnits[i]);
                // CopyFrom loops over the source's length and sets the bits only for copied units;
                // bits above that count keep their old value.
                this.SetSoloFlag(i, this.MixerUnits[i].Solo);
            }
        }

        /// <summary>
        /// ch: control chanel
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="value"></param>
        public void SetSoloFlag(int ch, ushort value)
        {
            // Clears or sets bit ch; for example ch = 3 with value 1 ORs in 0b1000, and value 0
            // ANDs with ~0b1000. Only the low five bits of a uint shift count are used, so ch must
            // stay within 0 to 31.
            if (value == 0)
            {
                soloFlags = soloFlags & ~((uint)1 << ch);
            }
            else
            {
                soloFlags = soloFlags | ((uint)1 << ch);
            }
        }

        public uint GetSoloFlags()
        {
            return soloFlags;
        }

        /// <summary>
        /// soloがONかの判定
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public bool SoloEnabled(int ch, bool IsStereo)
        {
            // In stereo mode, bits ch and ch + 1 are tested together; for example ch = 2 uses mask
            // 3 << 2 = 0b1100, which is true if either channel is soloed.
            if (IsStereo)
            {
                return (soloFlags & ((uint)3 << ch)) > 0;
            }
            else
            {
                return (soloFlags & ((uint)1 << ch)) > 0;
            }
        }

        /// <summary>
        /// 1chetionだけオンかどうかの判定。印部そもそもonかどうか。
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public bool SoloEnabledOnlyOne(int ch, bool IsStereo)
        {
            if (IsStereo)
            {
                // True when the pair has a solo and no bit outside it is set; for example flags
                // 0b1000 with ch = 2 gives 0b1000 & ~0b1100 = 0, so the result is true, but with
                // bit 0 also set the result is false.
                return SoloEnabled(ch, IsStereo) && ((soloFlags & ~((uint)3 << ch))) == 0;
            }
            else
            {
                return SoloEnabled(ch, IsStereo) && ((soloFlags & ~((uint)1 << ch))) == 0;
            }
        }

    }

    [System.Xml.Serialization.XmlRootAttribute("Input", Namespace = "")]
    public class MixerSectionInput
    {
        [System.Xml.Serialization.XmlElement("Output")]
        public MixerSectionOutput[] Output { get; set; }

        /// <summary>
        /// Leaves Output null for XmlSerializer; Reset guards against this.
        /// </summary>
        public MixerSectionInput() { }

        public MixerSectionInput(int numberOfOutputs, int numberOfUnits)
        {
            this.Output = new MixerSectionOutput[numberOfOutputs];
            for (int i = 0; i < numberOfOutputs; i++)
            {
                this.Output[i] = new MixerSectionOutput(numberOfUnits);
            }
        }

        public MixerSectionInput(MixerSectionInput param)
        {
            this.Output = new MixerSectionOutput[param.Output.Length];
            for (int i = 0; i < param.Output.Length; i++)
            {
                this.Output[i] = new MixerSectionOutput(param.Output[i]);
            }
        }

        public void Reset()
        {
            if (this.Output == null)
            {
                return;
            }

            for (int i = 0; i < this.Output.Length; i++)
            {
                this.Output[i].Reset();
            }
        }

        public void CopyFrom(MixerSectionInput param)
        {
            // Loops over the source's outputs, so the destination needs at least as many.
            for (int i = 0; i < param.Output.Length; i++)
            {
                this.Output[i].CopyFrom(param.Output[i]);
            }
        }
    }

    [System.Xml.Serialization.XmlRootAttribute("Mixer", Namespace = "")]
    public class MixerSectionParameter
    {
        [System.Xml.Serialization.XmlElement("InputMixer")]
        public MixerSectionInput Input { get; set; }

        [System.Xml.Serialization.XmlElement("PlaybackMixer")]
        public MixerSectionInput Playback { get; set; }

        /// <summary>
        /// MixerSection is excluded from XML and is not copied by the copy constructor, so copies
        /// start with 0.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public int MixerSection { get; set; }

        public MixerSectionParameter()
        {
            this.MixerSection = 0;
            // Ten outputs, the same count as the MixerSection enum members; inputs have 18 channel
            // units per output and playback has 20.
            Input = new MixerSectionInput(10, 18);
            Playback = new MixerSectionInput(10, 20);
        }

        public MixerSectionParameter(MixerSectionParameter param)
        {
            this.Input = new MixerSectionInput(param.Input);
            this.Playback = new MixerSectionInput(param.Playback);
        }

        public void Reset()
        {
            // Reset keeps the existing array sizes and only restores values.
            Input.Reset();
            Playback.Reset();
        }

        public void CopyFrom(MixerSectionParameter param)
        {
            Input.CopyFrom(param.Input);
            Playback.CopyFrom(param.Playback);
        }
    }

}
