namespace Camel.Controls
{
    // These events return a value; with several subscribers only the last one's result is used.

    /// <summary>
    /// ConvertTextToValueイベント用ハンドラ
    /// </summary>
    public delegate double ConvertTextToValueEventHandler(object sender, ConvertTextToValueEventArgs e);

    /// <summary>
    /// ConvertValueToTextイベント用のデリゲート
    /// </summary>
    public delegate string ConvertValueToTextEventHandler(object sender, ConvertValueToTextEventArgs e);

    /// <summary>
    /// ProcessNewValueイベント用のデリゲート
    /// </summary>
    public delegate double ProcessNewValueEventHandler(object sender, ProcessNewValueEventArgs e);

    /// <summary>
    /// ProcessThumbPositionイベント用のデリゲート
    /// </summary>
    public delegate double ProcessThumbPositionEventHandler(object sender, ProcessThumbPositionEventArgs e);
}
