using System.IO;
using System.Xml.Serialization;

using Camel.DataManagement;
using Camel.Serializer;

namespace Camel.Setting
{
    /// <summary>
    /// The application's own settings, kept in AppConfig.xml in the settings folder under the
    /// user's documents. Both update notices are on until the user turns them off.
    /// </summary>
    [XmlRoot("AppConfig", Namespace = "")]
    public class AppSetting
    {
        // 共有インスタンス
        private static AppSetting instance;

        private bool isApplicationUpdateNotificationEnabled = true;
        private bool isFirmwareUpdateNotificationEnabled = true;

        /// <summary>
        /// Read from the file on first use; a missing or unreadable file gives the defaults.
        /// </summary>
        public static AppSetting Instance()
        {
            if (instance == null)
            {
                instance = Load();
            }
            return instance;
        }

        /// <summary>
        /// Setting either flag writes the file at once.
        /// </summary>
        [XmlElement]
        public bool IsApplicationUpdateNotificationEnabled
        {
            get { return isApplicationUpdateNotificationEnabled; }
            set { isApplicationUpdateNotificationEnabled = value; Save(); }
        }

        [XmlElement]
        public bool IsFirmwareUpdateNotificationEnabled
        {
            get { return isFirmwareUpdateNotificationEnabled; }
            set { isFirmwareUpdateNotificationEnabled = value; Save(); }
        }

        // NOTE: シリアライズのため、デフォルトコンストラクタは必須。
        public AppSetting()
        {
        }

        internal static AppSetting Load()
        {
            AppSetting setting = ClassSerializer.ReadObject(FilePath(), typeof(AppSetting)) as AppSetting;
            return setting ?? new AppSetting();
        }

        /// <summary>
        /// Only the shared instance writes: the copy the serializer fills while reading the file
        /// passes through the setters too, and must not write the file it is reading.
        /// </summary>
        private void Save()
        {
            if (this == instance)
            {
                ClassSerializer.WriteObject(FilePath(), this, typeof(AppSetting));
            }
        }

        private static string FilePath()
        {
            // Null when the folder can't be made: reading then gives the defaults and writing nothing.
            string directory = ParameterFileManager.SavedDirectory();
            return directory == null ? null : Path.Combine(directory, Constants.ConfigurationFileName);
        }
    }
}
