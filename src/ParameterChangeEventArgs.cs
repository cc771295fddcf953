/*
 * Two event-argument types report what changed: a section, channel and parameter for parameter
 * changes, and a channel for memory events. The parameterless constructors mark every value as
 * unset.
 */
using System;
using Camel.MIDI;

namespace Camel
{
    // パラメータ変更時に呼ばれるイベント
    public class ParameterChangeEventArgs : EventArgs
    {
        // 変更があったセクション
        public MIDI.Section Section { get; private set; }

        // 変更があったチャンネル
        public int Channel { get; private set; }

        // 変更があったパラメータ
        public int Parameter { get; private set; }

        /// <summary>
        /// Unset is marked with Section.NONE and -1, so handlers can tell a general notice from one
        /// about a specific channel or parameter.
        /// </summary>
        public ParameterChangeEventArgs() {
            Section = MIDI.Section.NONE;
            Channel = -1;
            Parameter = -1;
        }

        public ParameterChangeEventArgs(MIDI.Section section, int ch, int param) {
            Section   = section;
            Channel   = ch;
            Parameter = param;
        }
    }

    // メモリー系イベントの通知クラス
    public class MemoryEventArgs : EventArgs
    {
        public int Channel;

        public MemoryEventArgs() {
            Channel = -1;
        }

        public MemoryEventArgs(int ch) {
            Channel   = ch;
        }

    }
}
