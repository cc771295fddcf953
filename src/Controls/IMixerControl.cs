using System;
using Camel.MIDI;

namespace Camel.Controls
{
    /// <summary>
    /// xmlから読み込んだパラメータをコントローラーに反映する処理、コントローラの動作を変更させるときに変更した値を引数として追加する
    /// DataType is the runtime type that Data returns and accepts in the implementations shown.
    /// </summary>
    public interface IMixerControl
    {
        /// <summary>
        /// コントローラーの拡大率
        /// </summary>
        double Scale { get; set; }

        /// <summary>
        /// コントローラの対応セクション
        /// </summary>
        MIDI.Section Section { get; set; }

        /// <summary>
        /// コントローラの対応チャンネル
        /// </summary>
        byte Channel { get; set; }

        /// <summary>
        /// コントローラの対応パラメータ
        /// </summary>
        byte Parameter { get; set; }

        /// <summary>
        /// The runtime type of Data is given by DataType. Section, Channel and Parameter together
        /// address one device parameter.
        /// </summary>
        Type DataType { get; }
        object Data { get; set; }

    }
}
