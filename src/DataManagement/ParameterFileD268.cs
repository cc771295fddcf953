/*
 * A version-tagged XML document holding one MixerParameter, read from and written to paths the
 * caller chooses. The parameterless constructor gives a default at version 1.0, which IsValidFile
 * checks a loaded file's version against.
 */
using System.Windows;
using System.Xml.Serialization;

using Camel.DataManagement.D268;

namespace Camel.DataManagement
{
    /// <summary>
    /// UAC-8で使用するパラメータファイルクラス
    /// 静的なメモリ情報であり、ユーザの編集を受け付ける
    /// </summary>
    [XmlRoot("MixSetting", Namespace = "")]
    public class ParameterFileD268 : IParameter
    {
        // ファイルのバージョン
        private const string FileVersion = "1.0";
        // ファイル名
        private const string fileName = "MixSetting.uac8";
        // XML要素名
        private const string NameOfD268 = "UAC-8";

        /// <summary>
        /// パラメータファイルの名前を返す。パラメータファイルの名前は一定。
        /// </summary>
        public string FileName { get { return ParameterFileD268.fileName; } }

        /// <summary>
        /// シリアライズ対象が自分自身であることを呼出元に教えるためのメソッド
        /// </summary>
        public System.Type Type { get { return typeof(ParameterFileD268); } }

        /// <summary>
        /// ファイルのバージョン
        /// </summary>
        [XmlElement("FileVersion")]
        public string Version { get; set; }

        /// <summary>
        /// UAC-8パラメータ
        /// </summary>
        [XmlElement(NameOfD268)]
        public D268.MixerParameter D268 { get; set; }


        // デフォルトコンストラクタ
        public ParameterFileD268()
        {
            this.Version = FileVersion;
            this.D268 = new MixerParameter();
        }

        // コピーコンストラクタ
        public ParameterFileD268(ParameterFileD268 param)
        {
            this.Version = param.Version;
            // D268 becomes a new MixerParameter built from the source's, not the source's own
            // object.
            this.D268 = new MixerParameter(param.D268);
        }

        /// <summary>
        /// パラメータファイルをパス指定で読み込む
        /// </summary>
        /// <param name="srcPath">絶対パス</param>
        /// <returns>読み込んだ内容。無い場合はnull。</returns>
        public static ParameterFileD268 Load(string srcPath)
        {
            // Returns null when the file is missing or does not deserialize as this type.
            return ParameterFileManager.LoadFrom(srcPath, typeof(ParameterFileD268)) as ParameterFileD268;
        }

        // それぞれのパラメータクラスに実装されたストア処理の呼び出し
        public FileStatus Save(string dstPath)
        {
            // Returns Complete only if the write succeeds and the file exists afterwards, and
            // SaveError otherwise.
            return ParameterFileManager.SaveTo(dstPath, this);
        }

        /// <summary>
        /// 適正になファイルかを判断する。
        /// </summary>
        public static bool IsValidFile(ParameterFileD268 file)
        {
            return file.Version == ParameterFileD268.FileVersion;
        }

    }
}
