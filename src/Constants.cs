/*
 * Application-wide constants: the app name, the settings folder and file names, a WPF pack URI
 * prefix for bundled images, and the S/PDIF channel number.
 */
using System;

namespace Camel
{
    /// <summary>
    /// MidijアプリからAmediaCamelApplicationで共通な定数
    /// </summary>
    static class Constants
    {
        public const string AppName = "UAC-8 MixEfx";
        public const string SettingFileFolderName = "UAC-8 MixEfx";
        public const string SettingFileName = "ParamSettings.xml";
        public const string ConfigurationFileName = "AppConfig.xml";

        /// <summary>
        /// Pack URI prefix for images compiled into the assembly; it ends with a slash, so an image
        /// file name can be appended directly.
        /// </summary>
        public const string ImagePath = @"pack://application:,,,/UAC-8 MixEfx;component/Resources/Images/";

        public const Byte ChannelSPDIF = 8;
    }
}
