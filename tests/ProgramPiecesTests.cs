/*
 * Tests the program's parts outside the MIDI layer: stored update-notice settings, localized
 * texts, slider maths and texts, memory save and recall, the update check's version comparison,
 * panel buttons, and parameter files. Each test gets a new instance with its own random temporary
 * folder. ParameterFileManager.PersonalDirectory points into that folder while the test runs.
 * Dispose puts the directory back, resets the shared MixerParameter and deletes the folder, so
 * mixer values and files do not carry over to other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Camel;
using Camel.DataManagement;
using Camel.DataManagement.D268;
using Camel.MIDI;
using Camel.Resource;
using Camel.Setting;
using Camel.ViewModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program's own pieces outside the MIDI layer: settings, texts, slider maths, memories
    /// and parameter files. Files go to a temporary folder in place of the user's documents.
    /// </summary>
    public class ProgramPiecesTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the real directory
        /// before it is redirected.
        /// </summary>
        private readonly string savedPersonal = ParameterFileManager.PersonalDirectory;
        /// <summary>
        /// A random name keeps each test instance's files apart.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ProgramPiecesTests()
        {
            Directory.CreateDirectory(temp);
            ParameterFileManager.PersonalDirectory = Path.Combine(temp, "docs");
        }

        public void Dispose()
        {
            ParameterFileManager.PersonalDirectory = savedPersonal;
            // Mixer values set by a test are cleared here, because MixerParameter.Instance is
            // shared.
            MixerParameter.Instance.Reset();
            // Recursive, since saved files sit in subfolders such as docs.
            Directory.Delete(temp, true);
        }

        [Fact]
        public void UpdateNoticesAreOnUntilTurnedOffAndStayOff()
        {
            // Both notices are expected on when nothing has turned them off.
            Assert.True(AppSetting.Load().IsApplicationUpdateNotificationEnabled);
            Assert.True(AppSetting.Load().IsFirmwareUpdateNotificationEnabled);

            // Set through the live instance, then read back with a fresh Load below to show the
            // change was stored.
            AppSetting.Instance().IsApplicationUpdateNotificationEnabled = false;
            AppSetting.Instance().IsFirmwareUpdateNotificationEnabled = true;

            AppSetting read = AppSetting.Load();
            Assert.False(read.IsApplicationUpdateNotificationEnabled);
            Assert.True(read.IsFirmwareUpdateNotificationEnabled);
            // Turned back on so later runs start from the enabled default.
            AppSetting.Instance().IsApplicationUpdateNotificationEnabled = true;
        }

        [Fact]
        public void EveryTextResolves()
        {
            // Any public static text that is null or empty fails, with the property's name as the
            // message.
            foreach (PropertyInfo text in typeof(LocalizeString).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                Assert.False(string.IsNullOrEmpty((string)text.GetValue(null)), text.Name);
            }
            // App.cs tells the two version checks apart by their addresses.
            Assert.True(Uri.IsWellFormedUriString(LocalizeString.AppNewVersionTxtURL, UriKind.Absolute));
            Assert.True(Uri.IsWellFormedUriString(LocalizeString.FirmNewVersionTxtURL_UAC_8, UriKind.Absolute));
            Assert.NotEqual(LocalizeString.AppNewVersionTxtURL, LocalizeString.FirmNewVersionTxtURL_UAC_8);
            // The file dialog filter must contain the parameter file's extension in the "|*.ext"
            // form.
            Assert.Contains("|*" + Path.GetExtension(new ParameterFileD268().FileName), LocalizeString.FileFilter);
        }

        /// <summary>
        /// Each row gives a value converter, its inverse, and the values at the bottom and top of
        /// the track. The lambdas put the linear pair, with its maximum of 60, into the same (value
        /// or position, length) shape as the curved pairs.
        /// </summary>
        public static IEnumerable<object[]> Sliders()
        {
            yield return new object[] { (Func<double, double, double>)((p, l) => SliderUtility.ConvertPositionToLinearValue(p, l, 60)),
                (Func<double, double, double>)((v, l) => SliderUtility.ConvertLinearValueToPosition(v, 60, l)), 0.0, 60.0 };
            yield return new object[] { (Func<double, double, double>)SliderUtility.ConvertPositionToCurvedValue1,
                (Func<double, double, double>)SliderUtility.ConvertCurvedValueToPosition1, -127.0, 6.0 };
            yield return new object[] { (Func<double, double, double>)SliderUtility.ConvertPositionToCurvedValue2,
                (Func<double, double, double>)SliderUtility.ConvertCurvedValueToPosition2, -127.0, 0.0 };
        }

        [Theory]
        [MemberData(nameof(Sliders))]
        public void SliderPositionAndValueInvertEachOther(Func<double, double, double> toValue, Func<double, double, double> toPosition, double bottom, double top)
        {
            // The three checks are that the ends map to bottom and top, that every sampled value
            // stays in range, and that the value maps back to its position to 9 decimal places.
            const double length = 302;
            Assert.Equal(bottom, toValue(0, length), 9);
            Assert.Equal(top, toValue(length, length), 9);
            // Steps of 15.1 divide the 302-long track into about 20 parts.
            for (double position = 0; position <= length; position += 15.1)
            {
                double value = toValue(position, length);
                Assert.InRange(value, bottom, top);
                Assert.Equal(position, toPosition(value, length), 9);
            }
        }

        /// <summary>
        /// For levels, -127 reads as "-inf". For pan, 50 is the centre: 0 reads "L50", and 73 reads
        /// "R23" because 73 - 50 = 23.
        /// </summary>
        [Theory]
        [InlineData(true, -127.0, "-inf")]
        [InlineData(true, -12.5, "-12.5")]
        [InlineData(false, 0.0, "L50")]
        [InlineData(false, 50.0, "C")]
        [InlineData(false, 73.0, "R23")]
        public void SliderTextsReadBack(bool level, double value, string text)
        {
            Assert.Equal(text, level ? SliderUtility.ConvertLevelValueToText(value) : SliderUtility.ConvertDoubleToPanString(value));
            // The 1.0 is only a fallback: as the next test shows, ConvertTextToValue returns its
            // first argument when the text can't be read.
            Assert.Equal(value, level ? SliderUtility.ConvertTextToValue(1.0, text) : SliderUtility.ConvertPanStringToDouble(text));
        }

        [Fact]
        public void UnreadableSliderTextKeepsTheValue()
        {
            Assert.Equal(-3.0, SliderUtility.ConvertTextToValue(-3.0, "loud"));
            // "L70" would lie past the L50 end, so NaN is returned instead of a value.
            Assert.True(double.IsNaN(SliderUtility.ConvertPanStringToDouble("L70")));
            Assert.True(double.IsNaN(SliderUtility.ConvertPanStringToDouble("middle")));
        }

        /// <summary>
        /// Saving goes through the memory buttons. Recalling through them can't run under Mono: the
        /// load sends the memory on Application.Current's dispatcher (and its method builds the
        /// effect alert window), so the recall is taken from the step the command runs,
        /// MixerParameter.LoadMemory.
        /// </summary>
        [Fact]
        public void MemorySavesTheMixerToFileAndRecallsIt()
        {
            MemoryViewModel memory = MainViewModel.Instance.MemoryViewModel;
            // The memory file must load before the Save button has anything to write into.
            Assert.Equal(FileStatus.Complete, MemoryFile.Load());
            MixerParameter.SetInputMixLevel(Section.INPUT_MAIN, 3, 1234);

            // With the Save button (channel 3) pressed first, the button for memory 2 (channel 1)
            // stores the mixer there instead of recalling it.
            memory.MemoryCommand.Execute(new TestControl(Section.NONE, 3, 0, null));   // Save
            memory.MemoryCommand.Execute(new TestControl(Section.NONE, 1, 0, null));   // Memory 2
            // Only the second of the three memory lamps is lit after saving.
            Assert.Equal(new[] { false, true, false }, memory.MemoryState);

            // Both the mixer and the in-memory copy are cleared, so the 1234 can only come back
            // from the file on disk.
            MixerParameter.Instance.Reset();
            MemoryFile.Instance.CopyFrom(new MemoryFile());
            Assert.Equal(FileStatus.Complete, MemoryFile.Load());
            // Index 1 is memory 2, the slot the Save step wrote to.
            Assert.Equal(FileStatus.Complete, MixerParameter.LoadMemory(1, LoadActiion.None));
            Assert.Equal(1234, MixerParameter.GetInputMixLevel(Section.INPUT_MAIN, 3));
            // Clears the blinking and selection the button presses left on the shared view model.
            memory.StopBlinkAndResetSelect();
        }

        /// <summary>
        /// The update check's comparison, as the reply reaches it: a reply file may carry a byte
        /// order mark and a line end, and the two versions may have different part counts.
        /// </summary>
        [Theory]
        [InlineData("\uFEFF1.0.0.1\r\n", "1.0.0.0", true)]
        [InlineData("1.3", "1.2.5", true)]
        [InlineData("1.2.5", "1.3", false)]
        public void UpdateCheckFindsTheNewerVersion(string received, string current, bool newer)
        {
            // The comparison is private, so it is called by reflection with the current version
            // first and the received bytes second.
            MethodInfo compare = typeof(UpdateChecker).GetMethod("CompareVersion", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.Equal(newer, compare.Invoke(UpdateChecker.SharedUpdateChecker, new object[] { current, System.Text.Encoding.UTF8.GetBytes(received) }));
        }

        [Fact]
        public void PanelButtonsOpenTheAreasAndSetTheWidth()
        {
            MainViewModel main = MainViewModel.Instance;
            // Channel 1 opens the computer area. Channel 0 opens the other area, and Data says
            // whether the button is on.
            main.PanelStateCommand.Execute(new TestControl(Section.NONE, 1, 0, true));
            Assert.Equal(PanelState.OpenComputer, main.Panel);
            main.PanelStateCommand.Execute(new TestControl(Section.NONE, 0, 0, true));
            // With both areas open, the converter gives a width of 1868.
            Assert.Equal(1868, Camel.Converter.DataConverter.ConvertStateToWidth(main.Panel));
            main.PanelStateCommand.Execute(new TestControl(Section.NONE, 0, 0, false));
            main.PanelStateCommand.Execute(new TestControl(Section.NONE, 1, 0, false));
            // Turning both buttons off returns the panel to Default.
            Assert.Equal(PanelState.Default, main.Panel);
        }

        [Fact]
        public void ParameterFileBringsTheMixerBackAndABrokenOneIsRefused()
        {
            string path = Path.Combine(temp, "mix.file");
            MixerParameter.SetInputPan(Section.INPUT_MAIN, 2, 20);
            // The saved file must hold the pan of 20 set just before.
            Assert.Equal(FileStatus.Complete, MixerParameter.Save(path));

            MixerParameter.Instance.Reset();
            // Loading after a reset must restore the pan from the file alone.
            Assert.Equal(FileStatus.Complete, MixerParameter.LoadFrom(path));
            Assert.Equal(20, MixerParameter.GetInputPan(Section.INPUT_MAIN, 2));

            // An XML document cut off in the middle must be refused as InvalidFile rather than
            // loaded in part.
            File.WriteAllText(path, "<MixSetting><FileVersion>1.0");
            Assert.Equal(FileStatus.InvalidFile, MixerParameter.LoadFrom(path));
        }
    }
}
