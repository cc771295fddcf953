/*
 * Exposes each piece of localized UI text as a static read-only property that passes a fixed key
 * to Manager.LocalizeString and returns its result. The properties store nothing, so every read
 * asks Manager.LocalizeString again and gets whatever it gives for that key at that moment.
 */
using System.Resources;

namespace Camel.Resource
{
    /// <summary>
    /// Every member is static, so callers read LocalizeString.Open and the rest without an
    /// instance. Each key literal is spelled exactly like its property name. Renaming a property
    /// leaves its key unchanged, so the literal must keep matching the resource entry's name.
    /// </summary>
    public class LocalizeString
    {
        /// <summary>
        /// Each getter builds no text of its own; the string returned is exactly what the lookup
        /// yields for the literal key.
        /// </summary>
        public static string File { get { return Manager.LocalizeString("File"); } }
        public static string Device { get { return Manager.LocalizeString("Device"); } }
        public static string Open { get { return Manager.LocalizeString("Open"); } }
        public static string Save { get { return Manager.LocalizeString("Save"); } }
        public static string SaveAs { get { return Manager.LocalizeString("SaveAs"); } }
        public static string AboutApp { get { return Manager.LocalizeString("AboutApp"); } }
        public static string Preferences { get { return Manager.LocalizeString("Preferences"); } }
        public static string Quit { get { return Manager.LocalizeString("Quit"); } }

        public static string NoDevice { get { return Manager.LocalizeString("NoDevice"); } }

        public static string FileFilter { get { return Manager.LocalizeString("FileFilter"); } }

        public static string SettingAppUpdate { get { return Manager.LocalizeString("SettingAppUpdate"); } }
        public static string SettingFwUpdate { get { return Manager.LocalizeString("SettingFwUpdate"); } }
        public static string SettingPowerManagement { get { return Manager.LocalizeString("SettingPowerManagement"); } }
        public static string Cancel { get { return Manager.LocalizeString("Cancel"); } }

        /// <summary>
        /// Title, Description and Execute keys come as a set per topic, here and for Upsampling and
        /// EfxEnable below. Adding another topic in the same form needs all three keys in the
        /// resources.
        /// </summary>
        public static string FactoryResetTitle { get { return Manager.LocalizeString("FactoryResetTitle"); } }
        public static string FactoryResetDescription { get { return Manager.LocalizeString("FactoryResetDescription"); } }
        public static string FactoryResetExecute{get{return Manager.LocalizeString("FactoryResetExecute"); }}

        public static string UpsamplingTitle { get { return Manager.LocalizeString("UpsamplingTitle"); } }
        public static string UpsamplingDescription { get { return Manager.LocalizeString("UpsamplingDescription"); } }
        public static string UpsamplingExecute { get { return Manager.LocalizeString("UpsamplingExecute"); } }

        public static string EfxEnableTitle { get { return Manager.LocalizeString("EfxEnableTitle"); } }
        public static string EfxEnableDescription { get { return Manager.LocalizeString("EfxEnableDescription"); } }
        public static string EfxEnableExecute { get { return Manager.LocalizeString("EfxEnableExecute"); } }

        /// <summary>
        /// The error keys are plain lookups like the rest. A key with no resource entry is handled
        /// inside Manager.LocalizeString, not here.
        /// </summary>
        public static string Error { get { return Manager.LocalizeString("Error"); } }
        public static string ConnectionErrorOccurred { get { return Manager.LocalizeString("ConnectionErrorOccurred"); } }
        public static string DeviceNotConnected { get { return Manager.LocalizeString("DeviceNotConnected"); } }
        public static string FailedToConnectDevice { get { return Manager.LocalizeString("FailedToConnectDevice"); } }
        public static string FailedToReadParamFile { get { return Manager.LocalizeString("FailedToReadParamFile"); } }
        public static string ParamFileBroken { get { return Manager.LocalizeString("ParamFileBroken"); } }
        public static string FileBroken { get { return Manager.LocalizeString("FileBroken"); } }
        public static string FailedToWriteParmFile { get { return Manager.LocalizeString("FailedToWriteParmFile"); } }
        public static string FailedToWriteFile { get { return Manager.LocalizeString("FailedToWriteFile"); } }

        public static string AppUpdateTitle { get { return Manager.LocalizeString("AppUpdateTitle"); } }
        public static string AppUpdateDescription { get { return Manager.LocalizeString("AppUpdateDescription"); } }
        public static string FirmwareUpdateTitle { get { return Manager.LocalizeString("FirmwareUpdateTitle"); } }
        public static string FirmwareUpdateDescription { get { return Manager.LocalizeString("FirmwareUpdateDescription"); } }
        public static string UpdateCheckBoxContent { get { return Manager.LocalizeString("UpdateCheckBoxContent"); } }

        /// <summary>
        /// The URL entries go through the same Manager.LocalizeString call as the display text, so
        /// these addresses are read from the localized resources rather than written in code.
        /// </summary>
        public static string ApplicationURL { get { return Manager.LocalizeString("ApplicationURL"); } }
        public static string AppNewVersionTxtURL { get { return Manager.LocalizeString("AppNewVersionTxtURL"); } }
        public static string FirmNewVersionTxtURL_UAC_8 { get { return Manager.LocalizeString("FirmNewVersionTxtURL_UAC_8"); } }
    }
}
