/*
 * Actions that may be needed when loading settings.
 */
namespace Camel.DataManagement.D268
{
    /// <summary>
    /// 読み込み時に必要な処理
    /// </summary>
    public enum LoadActiion
    {
        None = 0,
        DisableEfx = 1,
        DisableUpsampling = 2,
    }
}
