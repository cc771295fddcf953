/*
 * Resolves the application folder under the user's documents folder and moves parameter objects
 * between XML files and memory through ClassSerializer. SavedDirectory creates the folder on
 * demand and returns null when that fails. Save and Load turn that null into SaveError or null,
 * and otherwise combine the folder with each object's FileName.
 */
using System;
using System.Xml.Serialization;
using System.IO;

using Camel.Serializer;
using System.Windows;

namespace Camel.DataManagement
{
    /// <summary>
    /// パラメタを保存したファイルを管理するクラス
    /// ファイルパスは、これらのクラスが管理する
    /// </summary>
    public class ParameterFileManager
    {
        #region コンスタント
        // アプリケーションディレクトリ名
        private const string AppDirectory = "UAC-8 MixEfx";
        #endregion

        /// <summary>
        /// The user's documents folder, which holds the application directory. Tests point it at a
        /// temporary folder.
        /// </summary>
        internal static string PersonalDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        /// <summary>
        /// パスを指定して、保存先をファイルを出力する。
        /// </summary>
        public static FileStatus SaveTo(string dstPath, IParameter param)
        {
            // A serializer failure and a file missing after a reported success both yield
            // SaveError.
            if (!ClassSerializer.WriteObject(dstPath, param, param.GetType()))
            {
                return FileStatus.SaveError;
            }

            // ファイルの存在確認
            if (System.IO.File.Exists(dstPath))
            {
                return FileStatus.Complete;
            }
            
            return FileStatus.SaveError;
        }

        /// <summary>
        /// アプリケーションディレクトリを取得（ただし作成できなかったら、かえらない）
        /// </summary>
        public static string SavedDirectory()
        {
            // プログラムの保存先を取得
            string saveDirectoryPath = Path.Combine(ParameterFileManager.PersonalDirectory, ParameterFileManager.AppDirectory);
            // 保存先フォルダが存在しない場合、自動的に保存先作成を試行し、保存先作成できなかったらそこで処理終了。
            if (!Directory.Exists(saveDirectoryPath))
            {
                try
                {
                    // Any exception while creating the folder, such as missing permission, ends in
                    // null instead of propagating.
                    if (Directory.CreateDirectory(saveDirectoryPath) == null)
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return saveDirectoryPath;
        }

        /// <summary>
        /// 保存先をファイルを出力する。
        /// </summary>
        public static FileStatus Save(IParameter param)
        {
            // アプリケーションディレクトリを取得
            string path = ParameterFileManager.SavedDirectory();
            // ディレクトリの作成に失敗したら、エラー終了
            if (path == null)
            {
                return FileStatus.SaveError;
            }

            // The file name comes from the object, so each IParameter type keeps its own file in
            // the same folder.
            return ParameterFileManager.SaveTo(Path.Combine(path, param.FileName), param);
        }

        /// <summary>
        /// パスを指定して、ファイルログの読み込みをおこなう
        /// </summary>
        public static object LoadFrom(string srcPath, Type type)
        {
            // Returns null when srcPath does not exist or its content fails to deserialize as
            // type.
            return ClassSerializer.ReadObject(srcPath, type);
        }

        /// <summary>
        /// 読み込む。
        /// </summary>
        public static object Load(IParameter param)
        {
            // アプリケーションディレクトリを取得
            string path = ParameterFileManager.SavedDirectory();
            // ディレクトリの作成に失敗したら、エラー終了
            if (path == null)
            {
                return null;
            }

            // ファイルの存在チェック
            string filePath = Path.Combine(path, param.FileName);
            // A missing file yields a plain new object rather than null, so null here means only a
            // directory failure or a read failure.
            if (!File.Exists(filePath))
            {
                // 存在しない場合は、空を返す。
                return new Object();
            }

            // The runtime type of param selects the serializer, so param only supplies the file
            // name and the type.
            return ClassSerializer.ReadObject(filePath, param.GetType());
        }

    }
}
