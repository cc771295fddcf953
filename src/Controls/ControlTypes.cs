namespace Camel.Controls
{
    /// <summary>
    /// レベルメーターの種類
    /// </summary>
    public enum LevelMeterType
    {
        Default = 0,
        Short = 1,
    }

    /// <summary>
    /// スライダーの種類
    /// </summary>
    public enum MixerSliderType
    {
        Circular = 0,
        Vertical = 1,
    }

    /// <summary>
    /// スイッチの状態
    /// </summary>
    public enum SwitchState
    {
        /// <summary>
        /// Three-position switch whose values run from 0 to 2, left to right.
        /// </summary>
        Left = 0,
        Center = 1,
        Right = 2,
    }
}
