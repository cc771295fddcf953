/*
 * Result codes for file save and load; Complete is 0 and is the default value.
 */
namespace Camel.DataManagement
{
    /// <summary>
    /// ファイル処理の結果
    /// </summary>
    public enum FileStatus
    {
        Complete = 0,
        SaveError = 1,
        LoadError = 2,
        InvalidFile = 3,
        ExfOnfError = 4,
        ConnectionError = 5,
        Unknown = 6,
    }
}
