/*
 * Checks the runner's system configuration file and the IO tag view model. The first test saves a
 * configuration through the singleton service and reads it back through a second instance built
 * with the non-public constructor. It then corrupts the file to get the defaults, and in finally
 * restores the previous file text or deletes a file that did not exist before. The tag tests bind
 * an IOTagViewModel to one tag each, push values with UpdateValue and read Value, DataQuality and
 * EngineerValue in the display modes chosen by ChangeTypeIndex. Each tag test disposes its view
 * model at the end, and the first checks that a disposed one stops following the tag.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.Runner.ViewModel;

namespace Tests
{
    [Collection("ServerHost")]
    public class RunnerTests
    {
        [Fact]
        public void SystemConfigurationIsSavedAndReadBySystemConfigService()
        {
            var service = SystemConfigService.GetInstance();
            // The current configuration and the raw file text (null when there is no file) are
            // kept so that finally can put both back.
            var original = service.SystemConfig;
            var file = SystemConfigService.ConfigFile;
            var originalText = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                // What the system configuration view saves: language, startup project, WPF or tray version.
                var config = new SystemConfig { Language = "en-us", UseWPFVersion = true, RunnerExitNeedPassword = true };
                config.ProjectConfig.DefaultProject = Path.Combine(Path.GetTempPath(), "Demo", "Demo.sproj");
                // The exit password is stored as the MD5 hash of "abc" in UTF-8. The read-back
                // compares hashes, not plain text.
                config.RunnerExitPassword = SafetyUtil.MD5("abc", Encoding.UTF8);
                service.Save(config);
                // GetStartupProject must already return the DefaultProject just saved.
                Assert.Equal(config.ProjectConfig.DefaultProject, ServerHostManager.GetStartupProject());

                // What the next start of the runtime reads from the file.
                var read = ((SystemConfigService)Activator.CreateInstance(typeof(SystemConfigService), true)).SystemConfig;
                Assert.Equal("en-us", read.Language);
                Assert.True(read.UseWPFVersion);
                Assert.True(read.RunnerExitNeedPassword);
                Assert.Equal(config.RunnerExitPassword, read.RunnerExitPassword);
                Assert.Equal(config.ProjectConfig.DefaultProject, read.ProjectConfig.DefaultProject);
                // Only DefaultProject was set, so CurrentProject reads back as null.
                Assert.Null(read.ProjectConfig.CurrentProject);

                // An unreadable file gives the default configuration.
                File.WriteAllText(file, "{ not json");
                var defaults = ((SystemConfigService)Activator.CreateInstance(typeof(SystemConfigService), true)).SystemConfig;
                // With unparsable JSON the service falls back to the default configuration:
                // Chinese language and the non-WPF version.
                Assert.Equal("zh-cn", defaults.Language);
                Assert.False(defaults.UseWPFVersion);
            }
            finally
            {
                // The saved object is put back through the service first. The file text then
                // overwrites whatever that save wrote, or the file is removed if none existed
                // before.
                service.Save(original);
                if (originalText == null)
                {
                    File.Delete(file);
                }
                else
                {
                    File.WriteAllText(file, originalText);
                }
            }
        }

        [Fact]
        public void IOTagViewModelWritesTheTagAndFollowsItsValue()
        {
            var tag = new Int32IOTag { Name = "T1" };
            tag.Address.DataType = DataType.Int32;
            var viewModel = new IOTagViewModel(tag);

            // A string typed into the view model is parsed and written to the tag, so "12" becomes
            // the Int32 value 12.
            viewModel.Value = "12";
            Assert.Equal(12, tag.Value);

            // Quality is passed as the ushort of the DataQuality enum. The view model shows it by
            // name, "Good".
            tag.UpdateValue(5, (ushort)DataQuality.Good);
            Assert.Equal(5, viewModel.Value);
            Assert.Equal("Good", viewModel.DataQuality);
            // Index 0 shows the value in binary with a trailing B: 5 becomes "101B".
            viewModel.ChangeTypeIndex = 0;
            Assert.Equal("101B", viewModel.EngineerValue);
            // Index 3 shows hex in groups of four digits. 5 appears as sixteen digits,
            // zero-padded.
            viewModel.ChangeTypeIndex = 3;
            Assert.Equal("0x0000 0000 0000 0005", viewModel.EngineerValue);

            // Dispose detaches the view model from the tag, so the later update to 6 leaves Value
            // at 5.
            viewModel.Dispose();
            tag.UpdateValue(6, (ushort)DataQuality.Good);
            Assert.Equal(5, viewModel.Value);
        }

        [Fact]
        public void AFloatTagsHexValueShowsItsHighestByteFirst()
        {
            var tag = new FloatIOTag { Name = "F1" };
            tag.Address.DataType = DataType.Float;
            var viewModel = new IOTagViewModel(tag);

            tag.UpdateValue(12.5f, (ushort)DataQuality.Good);
            viewModel.ChangeTypeIndex = 3;
            // 12.5f has the IEEE 754 bit pattern 0x41480000. It is shown high byte first, split
            // into two groups of four digits.
            Assert.Equal("0x4148 0000", viewModel.EngineerValue);
            viewModel.Dispose();
        }

        [Fact]
        public void ADateTimeTagsNewValueReachesItsViewModel()
        {
            var tag = new DateTimeIOTag { Name = "D1" };
            tag.Address.DataType = DataType.DateTime;
            var viewModel = new IOTagViewModel(tag);

            var time = new DateTime(2024, 5, 6, 7, 8, 9);
            tag.UpdateValue(time, (ushort)DataQuality.Good);
            // For a DateTime tag, EngineerValue holds the DateTime itself, not a formatted string.
            Assert.Equal(time, viewModel.EngineerValue);
            viewModel.Dispose();
        }

        [Fact]
        public void AFloatTagsValueIsShownInAnyCultureAndForNaN()
        {
            var tag = new FloatIOTag { Name = "F2" };
            tag.Address.DataType = DataType.Float;
            var viewModel = new IOTagViewModel(tag);
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                // Under de-DE the decimal separator is a comma, so 1.5 is shown as the string
                // "1,5". NaN comes back as the float NaN, not as text.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                tag.UpdateValue(1.5f, (ushort)DataQuality.Good);
                Assert.Equal("1,5", viewModel.Value);
                tag.UpdateValue(float.NaN, (ushort)DataQuality.Good);
                Assert.Equal(float.NaN, viewModel.Value);
            }
            finally
            {
                // The thread culture is restored so later tests format numbers as before.
                System.Globalization.CultureInfo.CurrentCulture = culture;
                viewModel.Dispose();
            }
        }
    }
}
