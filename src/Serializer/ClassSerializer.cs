/*
 * Thin wrappers over XmlSerializer that write an object to a file as UTF-8 XML and read it back.
 * Exceptions thrown while writing or deserializing become false or null.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.IO;

namespace Camel.Serializer
{
    /// <summary>
    /// クラスのシリアライズ処理
    /// </summary>
    public class ClassSerializer
    {
        // ファイル書き込み
        public static bool WriteObject(string filePath, object graph, Type type)
        {
            // シリアライザを作成
            XmlSerializer serializer = new XmlSerializer(type);
            // XmlWriter を作成（BOM を無効にした UTF-8）
            XmlWriterSettings settings = new XmlWriterSettings();
            // Writes UTF-8 without a byte order mark.
            settings.Encoding = new UTF8Encoding(false);
            try
            {
                // The using block closes the writer before true is returned, so the file is
                // complete when SaveTo checks for it.
                using (XmlWriter writer = XmlWriter.Create(filePath, settings))
                {
                    // オブジェクトをシリアライズ
                    serializer.Serialize(writer, graph);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static object ReadObject(string filePath, Type type)
        {
            // A missing file returns null before any serializer is built.
            if (!File.Exists(filePath))
            {
                return null;
            }

            // シリアライザを作成
            XmlSerializer serializer = new XmlSerializer(type);
            using (XmlReader reader = XmlReader.Create(filePath))
            {
                try
                {
                    // XMLファイルから読み込み
                    return serializer.Deserialize(reader);
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
