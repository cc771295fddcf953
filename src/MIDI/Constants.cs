namespace Camel.MIDI
{
    /// <summary>
    /// channel data
    /// </summary>
    public enum Channel : byte
    {
        #region preampch
        /// <summary>
        /// input1
        /// </summary>
        PREAMP_INPUT1 = 0x00,
        
        /// <summary>
        /// input2
        /// </summary>
        PREAMP_INPUT2 = 0x01,
        
        /// <summary>
        /// input3
        /// </summary>
        PREAMP_INPUT3 = 0x02,
        
        /// <summary>
        /// input4
        /// </summary>
        PREAMP_INPUT4 = 0x03,

        /// <summary>
        /// input5
        /// </summary>
        PREAMP_INPUT5 = 0x04,

        /// <summary>
        /// input6
        /// </summary>
        PREAMP_INPUT6 = 0x05,

        /// <summary>
        /// input7
        /// </summary>
        PREAMP_INPUT7 = 0x06,

        /// <summary>
        /// input8
        /// </summary>
        PREAMP_INPUT8 = 0x07,

        /// <summary>
        /// SPDIF1
        /// </summary>
        PREAMP_SPDIF1 = 0x08,

        /// <summary>
        /// SPDIF2
        /// </summary>
        PREAMP_SPDIF2 = 0x09,

        /// <summary>
        /// ADAT1
        /// </summary>
        PREAMP_ADAT1 = 0x0A,

        /// <summary>
        /// ADAT2
        /// </summary>
        PREAMP_ADAT2 = 0x0B,
        
        /// <summary>
        /// ADAT3
        /// </summary>
        PREAMP_ADAT3 = 0x0C,
        
        /// <summary>
        /// ADAT4
        /// </summary>
        PREAMP_ADAT4 = 0x0D,
        
        /// <summary>
        /// ADAT5
        /// </summary>
        PREAMP_ADAT5 = 0x0E,
        
        /// <summary>
        /// ADAT6
        /// </summary>
        PREAMP_ADAT6 = 0x0F,
        
        /// <summary>
        /// ADAT7
        /// </summary>
        PREAMP_ADAT7 = 0x10,
        
        /// <summary>
        /// ADAT8
        /// </summary>
        PREAMP_ADAT8 = 0x11,
        #endregion

        #region input
        //preampと戻りが違うが、ご愛嬌
        /// <summary>
        /// input1
        /// </summary>
        INPUT_INPUT1 = 0x00,

        /// <summary>
        /// input2
        /// </summary>
        INPUT_INPUT2 = 0x01,

        /// <summary>
        /// input3
        /// </summary>
        INPUT_INPUT3 = 0x02,

        /// <summary>
        /// input4
        /// </summary>
        INPUT_INPUT4 = 0x03,

        /// <summary>
        /// input5
        /// </summary>
        INPUT_INPUT5 = 0x04,

        /// <summary>
        /// input6
        /// </summary>
        INPUT_INPUT6 = 0x05,

        /// <summary>
        /// input7
        /// </summary>
        INPUT_INPUT7 = 0x06,

        /// <summary>
        /// input8
        /// </summary>
        INPUT_INPUT8 = 0x07,

        /// <summary>
        /// SPDIF1
        /// </summary>
        INPUT_SPDIF1 = 0x08,

        /// <summary>
        /// SPDIF2
        /// </summary>
        INPUT_SPDIF2 = 0x09,

        /// <summary>
        /// ADAT1
        /// </summary>
        INPUT_ADAT1 = 0x0A,

        /// <summary>
        /// ADAT2
        /// </summary>
        INPUT_ADAT2 = 0x0B,
        
        /// <summary>
        /// ADAT3
        /// </summary>
        INPUT_ADAT3 = 0x0C,
        
        /// <summary>
        /// ADAT4
        /// </summary>
        INPUT_ADAT4 = 0x0D,
        
        /// <summary>
        /// ADAT5
        /// </summary>
        INPUT_ADAT5 = 0x0E,
        
        /// <summary>
        /// ADAT6
        /// </summary>
        INPUT_ADAT6 = 0x0F,
        
        /// <summary>
        /// ADAT7
        /// </summary>
        INPUT_ADAT7 = 0x10,
        
        /// <summary>
        /// ADAT8
        /// </summary>
        INPUT_ADAT8 = 0x11,
        #endregion

        #region output
        /// <summary>
        /// Each region restarts at 0, so many names share a value, and only the Section sent with a
        /// code decides which name is meant. Enum.ToString may return any name that has the same
        /// value. PLAYBACK_1 to PLAYBACK_20 are 0x00 to 0x13.
        /// </summary>
        PLAYBACK_1 = 0x00,

        PLAYBACK_2 = 0x01,

        PLAYBACK_3 = 0x02,

        PLAYBACK_4 = 0x03,

        PLAYBACK_5 = 0x04,

        PLAYBACK_6 = 0x05,

        PLAYBACK_7 = 0x06,

        PLAYBACK_8 = 0x07,

        PLAYBACK_9 = 0x08,

        PLAYBACK_10 = 0x09,
        
        PLAYBACK_11 = 0x0A,
        
        PLAYBACK_12 = 0x0B,

        PLAYBACK_13 = 0x0C,

        PLAYBACK_14 = 0x0D,

        PLAYBACK_15 = 0x0E,

        PLAYBACK_16 = 0x0F,

        PLAYBACK_17 = 0x10,

        PLAYBACK_18 = 0x11,

        PLAYBACK_19 = 0x12,

        PLAYBACK_20 = 0x13,

        #endregion

        #region master
        /// <summary>
        /// Same order as MixerSection, so the two values line up; for example, SPDIF is 5 in both.
        /// </summary>
        MASTER_MAIN = 0,

        MASTER_LINE12 = 1,

        MASTER_LINE34 = 2,

        MASTER_LINE56 = 3,

        MASTER_LINE78 = 4,

        MASTER_SPDIF = 5,

        MASTER_ADAT12 = 6,

        MASTER_ADAT34 = 7,

        MASTER_ADAT56 = 8,

        MASTER_ADAT78 = 9,
        #endregion

        #region sendeffect
        /// <summary>
        /// input&playback ch1
        /// </summary>
        EFX_SEND_CH1 = 0,
                
        /// <summary>
        /// input&playback ch2
        /// </summary>
        EFX_SEND_CH2 = 1,
        #endregion

        #region EFX_INS
        /// <summary>
        /// input1 (pre-fader)
        /// </summary>
        EFX_INS_INPUT1 = 0,

        /// <summary>
        /// input2 (pre-fader)
        /// </summary>
        EFX_INS_INPUT2 = 1,

        /// <summary>
        /// input3 (pre-fader)
        /// </summary>
        EFX_INS_INPUT3 = 2,

        /// <summary>
        /// input4 (pre-fader)
        /// </summary>
        EFX_INS_INPUT4 = 3,

        /// <summary>
        /// input5 (pre-fader)
        /// </summary>
        EFX_INS_INPUT5 = 4,

        /// <summary>
        /// input6 (pre-fader)
        /// </summary>
        EFX_INS_INPUT6 = 5,

        /// <summary>
        /// input7 (pre-fader)
        /// </summary>
        EFX_INS_INPUT7 = 6,

        /// <summary>
        /// input8 (pre-fader)
        /// </summary>
        EFX_INS_INPUT8 = 7,

        /// <summary>
        /// spdif1 (pre-fader)
        /// </summary>
        EFX_INS_SPDIF1 = 8,

        /// <summary>
        /// spdif2 (pre-fader)
        /// </summary>
        EFX_INS_SPDIF2 = 9,

        /// <summary>
        /// adat1 (pre-fader)
        /// </summary>
        EFX_INS_ADAT1 = 10,

        /// <summary>
        /// adat2 (pre-fader)
        /// </summary>
        EFX_INS_ADAT2 = 11,

        /// <summary>
        /// adat3 (pre-fader)
        /// </summary>
        EFX_INS_ADAT3 = 12,

        /// <summary>
        /// adat4 (pre-fader)
        /// </summary>
        EFX_INS_ADAT4 = 13,

        /// <summary>
        /// adat5 (pre-fader)
        /// </summary>
        EFX_INS_ADAT5 = 14,

        /// <summary>
        /// adat6 (pre-fader)
        /// </summary>
        EFX_INS_ADAT6 = 15,

        /// <summary>
        /// adat7 (pre-fader)
        /// </summary>
        EFX_INS_ADAT7 = 16,

        /// <summary>
        /// adat8 (pre-fader)
        /// </summary>
        EFX_INS_ADAT8 = 17,
        #endregion

        EXTR_SETTING_PAGE1 = 0x00,
        
        EXTR_SETTING_PAGE2 = 0x01,
        
        EXTR_SETTING_PAGE3 = 0x02,

        #region Special Flag
        /// <summary>
        /// Both names are 0x00; only the section they are sent with tells them apart.
        /// </summary>
        CTRL_COMMAND_FACTORYRESET = 0x00,

        CTRL_COMMAND_DEFAULT = 0x00,
        #endregion
    }

    

    /// <summary>
    /// parameter of section preamp
    /// </summary>
    public enum PrmPreAmp : byte
    {
        /// <summary>
        /// GAIN to HI_Z run from 0 to 7, and EOP is 8, one past the last code and equal to their
        /// count.
        /// </summary>
        GAIN = 0x00,
        AUTO = 0x01,
        GAIN_MARGIN = 0x02,
        LOCUT = 0x03,
        PHASE = 0x04,
        PHANTOM = 0x05,
        LINK = 0x06,
        HI_Z = 0x07,
        EOP = 0x08,
        //メイン、デバイスごとのアレイではなく2つしかないのでフラッグだけでOK
    }

    /// <summary>
    /// parameters of section input
    /// </summary>
    public enum PrmInput : byte
    {
        /// <summary>
        /// Shares codes 0x00 to 0x06 with PrmPlayback. Input has no PHASE, so its EOP is 7 rather
        /// than 8.
        /// </summary>
        MUTE = 0x00,
        SOLO = 0x01,
        FXSEND1 = 0x02,
        FXSEND2 = 0x03,
        PAN = 0x04,
        LEVEL = 0x05,
        LINK = 0x06,
        EOP = 0x07,
    }

    public enum PrmPlayback : byte
    {
        MUTE = 0x00,
        SOLO = 0x01,
        FXSEND1 = 0x02,
        FXSEND2 = 0x03,
        PAN = 0x04,
        LEVEL = 0x05,
        LINK = 0x06,
        /// <summary>
        /// Playback only. PHASE takes 0x07, which pushes EOP to 0x08.
        /// </summary>
        PHASE = 0x07,
        EOP = 0x08,
    }

    /// <summary>
    ///  parameter of section master
    /// </summary>
    public enum PrmMaster : byte
    {
        MUTE = 0x00,
        LOOPBACK = 0x01,
        DIM = 0x02,
        MONO = 0x03,
        FXRETURN1 = 0x04,
        FXRETURN2 = 0x05,
        BAL = 0x06,
        LEVEL = 0x07,
        /// <summary>
        /// 0x08 equals the number of master parameter codes.
        /// </summary>
        EOP = 0x08,
    }

    /// <summary>
    /// parameter of section efx_send
    /// </summary>
    public enum PrmEfxSend : byte
    {
        /// <summary>
        /// PRMn equals n + 1, so PRM01 is 0x02 and PRM16 is 0x11. EOP is 0x12, that is 18, the
        /// total count.
        /// </summary>
        ONOFF = 0x00,
        TYPE = 0x01,
        PRM01 = 0x02,
        PRM02 = 0x03,
        PRM03 = 0x04,
        PRM04 = 0x05,
        PRM05 = 0x06,
        PRM06 = 0x07,
        PRM07 = 0x08,
        PRM08 = 0x09,
        PRM09 = 0x0A,
        PRM10 = 0x0B,
        PRM11 = 0x0C,
        PRM12 = 0x0D,
        PRM13 = 0x0E,
        PRM14 = 0x0F,
        PRM15 = 0x10,
        PRM16 = 0x11,
        EOP = 0x12,
    }

    /// <summary>
    /// parameter of section efx_ins
    /// </summary>
    public enum PrmEfxIns : byte
    {
        /// <summary>
        /// Same layout as PrmEfxSend, so each code refers to the same slot in both.
        /// </summary>
        ONOFF = 0x00,
        TYPE = 0x01,
        PRM01 = 0x02,
        PRM02 = 0x03,
        PRM03 = 0x04,
        PRM04 = 0x05,
        PRM05 = 0x06,
        PRM06 = 0x07,
        PRM07 = 0x08,
        PRM08 = 0x09,
        PRM09 = 0x0A,
        PRM10 = 0x0B,
        PRM11 = 0x0C,
        PRM12 = 0x0D,
        PRM13 = 0x0E,
        PRM14 = 0x0F,
        PRM15 = 0x10,
        PRM16 = 0x11,
        EOP = 0x12,
    }

    public enum PrmControl : byte
    {
        /// <summary>
        /// Device codes, not a dense range: 0x0D is unassigned, so a loop from 0 to UPSAMPLING
        /// would send that unassigned code.
        /// </summary>
        FACTORY_RESET = 0x00,
        DIRECT_MONITOR = 0x01,
        CC_MODE = 0x02,
        PHANTOM_VOLTAGE = 0x03,
        ADC_RESET = 0x04,
        DAC_RESET = 0x05,
        DAC_MUTE = 0x06,
        A_MUTE = 0x07,
        DSP_MUTE = 0x08,
        UART_TEST = 0x09,
        INPUT_MUTE = 0x0A,
        AUDIO_THRU = 0x0B,
        CHANGE_CLK_SOURCE = 0x0C,
        IECLK_CTRL = 0x0E,
        ELRCK_CTRL = 0x0F,
        LOCK_STATUS = 0x10,
        ERROR_STATUS = 0x11,
        PHONES2_SELECT = 0x12,
        OFFMODE = 0x13,
        OFFMODE_SETTING = 0x14,
        UPSAMPLING = 0x15,
    }

    public enum PrmDspControl:byte
    {
        /// <summary>
        /// Clock-change steps: each SET_ code is followed by its DONE_ code at the next value (1
        /// then 2, 3 then 4, 5 then 6), in the order pre, post, finish.
        /// </summary>
        DONE_DSP_START_UP = 0x00,
        SET_PRE_CLKCHANGE = 0x01,
        DONE_PRE_CLKCHANGE = 0x02,
        SET_POST_CLKCHANGE = 0x03,
        DONE_POST_CLKCHANGE = 0x04,
        SET_FINISH_CLKCHANGE = 0x05,
        DONE_FINISH_CLKCHANGE = 0x06,
    }

    /// <summary>
    /// clock source select
    /// </summary>
    public enum ClockSource 
    {
        /// <summary>
        /// Backed by int, unlike the byte enums around it. Unknown (0x05) comes after every real
        /// source.
        /// </summary>
        Internal22M = 0x00,
        Internal24M = 0x01,
        ADAT = 0x02,
        WCLK = 0x03,
        SPDIF = 0x04,
        Unknown = 0x05,
    }

    /// <summary>
    /// SectionフラグはMIDI.Sectionにある
    /// 8bitすべてで表現可能
    /// </summary>
    public enum Section : byte
    {
        /// <summary>
        /// The upper nibble is the group: 0x10 preamp, 0x20 input, 0x30 playback, 0x40 master, 0x50
        /// effects, 0x60 settings and control. Under INPUT_ and PLAYBACK_ the lower nibble is the
        /// MixerSection index, so INPUT_SPDIF = 0x20 + 5.
        /// </summary>
        NONE = 0x00,
        PREAMP = 0x10,
        INPUT_MAIN = 0x20,
        //Lineはinput/playbackで挟み込んで対応
        INPUT_LINE12 = 0x21,
        INPUT_LINE34 = 0x22,
        INPUT_LINE56 = 0x23,
        INPUT_LINE78 = 0x24,
        INPUT_SPDIF = 0x25,
        INPUT_ADAT12 = 0x26,
        INPUT_ADAT34 = 0x27,
        INPUT_ADAT56 = 0x28,
        INPUT_ADAT78 = 0x29,
        PLAYBACK_MAIN = 0x30,
        PLAYBACK_LINE12 = 0x31,
        PLAYBACK_LINE34 = 0x32,
        PLAYBACK_LINE56 = 0x33,
        PLAYBACK_LINE78 = 0x34,
        PLAYBACK_SPDIF = 0x35,
        PLAYBACK_ADAT12 = 0x36,
        PLAYBACK_ADAT34 = 0x37,
        PLAYBACK_ADAT56 = 0x38,
        PLAYBACK_ADAT78 = 0x39,
        MASTER = 0x40,
        //input/playbackともに MainOut,LIne1,Line2,SPDIF Master....ADAT...
        EFX_SEND = 0x50,
        /// <summary>
        /// EFX_INS1 and EFX_INS2 sit at 0x58 and 0x59, inside the 0x50 effect group.
        /// </summary>
        EFX_INS1 = 0x58,
        EFX_INS2 = 0x59,
        EXTR_SETTING = 0x60,
        CONTROL = 0x61,
        DSP_CONTROL = 0x62,
        
    }

    public enum PrmExtr : byte
    {
        
        SETTING_PAGE1_FS_HIGH = 0x00,
        SETTING_PAGE1_FS_LOW = 0x01,
    }

}
