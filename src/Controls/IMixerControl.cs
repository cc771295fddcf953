using System;
using Camel.MIDI;

namespace Camel.Controls
{
    /// <summary>
    /// DataType is the runtime type that Data returns and accepts in the implementations shown.
    /// </summary>
    public interface IMixerControl
    {
        double Scale { get; set; }
        Section Section { get; set; }
        byte Channel { get; set; }
        byte Parameter { get; set; }
        Type DataType { get; }
        object Data { get; set; }
    }
}
