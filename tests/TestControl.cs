using System;
using Camel.Controls;
using Camel.MIDI;

namespace Tests
{
    /// <summary>
    /// Stands where a WPF control would be clicked: WPF controls can't be made under Mono, so a
    /// view-model command gets this as its sender, with the Section, Channel, Parameter and Data
    /// that the control would carry.
    /// </summary>
    public class TestControl : IMixerControl
    {
        public TestControl(Section section, int channel, int parameter, object data)
        {
            Section = section;
            Channel = (byte)channel;
            Parameter = (byte)parameter;
            Data = data;
        }

        public double Scale { get; set; } = 1.0;
        public Section Section { get; set; }
        public byte Channel { get; set; }
        public byte Parameter { get; set; }
        public Type DataType => Data?.GetType();
        public object Data { get; set; }
    }
}
