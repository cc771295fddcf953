/*
 * Holds the mixer parameter working set as one process-wide instance that is serialized to a fixed
 * XML file in the application directory. Load reads that file and copies the result into Instance
 * rather than replacing it, so references already held to Instance see the new values. Save writes
 * back to the same file name.
 */
using System.Windows;
using System.Xml.Serialization;
using System.IO;
using System;

using Camel.DataManagement.D268;

namespace Camel.DataManagement
{
    /// <summary>
    /// UAC-8のアプリ起動時から終了時まで管理される
    /// 作業領域クラス。
    /// ただし、最後に終了する時にストアされる
    /// </summary>
    [XmlRoot("ParamSettings", Namespace = "")]
    public class MemoryFile : IParameter
    {
        #region メンバ変数
        // 自身のインスタンス
        private static MemoryFile instance;

        // ファイルのバージョン
        private const string FileVersion = "1.0";
        // ファイル名
        private const string parameterFile = "ParamSettings.xml";
        // XML要素名
        private const string NameOfD268 = "UAC-8";
        #endregion

        /// <summary>
        /// Created on first access; Load fills this same object instead of assigning a new one.
        /// </summary>
        public static MemoryFile Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MemoryFile();
                }
                return instance; 
            }
        }

        /// <summary>
        /// パラメータファイルの名前を返す。パラメータファイルの名前は一定。
        /// </summary>
        public string FileName { get { return parameterFile; } }

        /// <summary>
        /// シリアライズ対象が自分自身であることを呼出元に教えるためのメソッド
        /// </summary>
        public Type Type { get { return typeof(MemoryFile); } }

        /// <summary>
        /// ファイルのバージョン
        /// </summary>
        [XmlElement("FileVersion")]
        public string Version { get; set; }

        /// <summary>
        /// MIDIデータメモリ
        /// </summary>
        [XmlElement(NameOfD268)]
        public D268.MixerParameters D268 { get; set; }

        // デフォルトコンストラクタ
        // NOTE: デフォルトコンストラクタは、必ず用意しなければならない。
        // 内部でシリアライズを行うため、省略するとランタイムエラーとなる。
        public MemoryFile()
        {
            this.Version = FileVersion;
            this.D268 = new MixerParameters();
        }


        // コピーコンストラクタ
        public MemoryFile(MemoryFile param)
        {
            this.Version = param.Version;
            this.D268 = new MixerParameters(param.D268);
        }

        public void CopyFrom(MemoryFile param)
        {
            this.Version = param.Version;
            // Keeps this object's existing D268 and copies values into it, whereas the copy
            // constructor creates a new one.
            this.D268.CopyFrom(param.D268);
        }

        /// <summary>
        /// 個別対応したストアファイルを呼び出す
        /// </summary>
        /// <returns>ファイル入力時に発生させた結果</returns>
        public static FileStatus Load()
        {
            // XMLファイルへのフルパス
            string directory = ParameterFileManager.SavedDirectory();
            // A null directory makes File.Exists return false, so a directory failure is handled
            // like a missing file.
            string filePath = directory == null ? null : Path.Combine(directory, MemoryFile.parameterFile);

            // ファイルがない場合は、空ファイル
            if (!File.Exists(filePath))
            {
                // Having no saved file yet is not an error: Instance is reset to defaults and
                // Complete is returned.
                Instance.CopyFrom(new MemoryFile());
                return FileStatus.Complete;
            }

            // 記録したファイルを取得
            MemoryFile src = ParameterFileManager.LoadFrom(filePath, typeof(MemoryFile)) as MemoryFile;

            // 空ファイルの場合は、処理終了
            if (src == null)
            {
                // LoadFrom gives null when the XML fails to deserialize; Instance is still reset
                // so it keeps no previous values.
                Instance.CopyFrom(new MemoryFile());
                return FileStatus.InvalidFile;
            }

            Instance.CopyFrom(src);
            return FileStatus.Complete;
        }

        /// <summary>
        /// 個別対応したストアファイルを呼び出す
        /// </summary>
        /// <returns>ファイル出力時に発生させた結果</returns>
        public FileStatus Save()
        {
            // Returns SaveError if the directory can't be obtained or the write fails.
            return ParameterFileManager.Save(this);
        }

        /// <summary>
        /// 適正になファイルかを判断する。
        /// </summary>
        public static bool IsValidFile(MemoryFile file)
        {
            return file.Version == MemoryFile.FileVersion;
        }
    }
}
