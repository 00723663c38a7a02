/*
 * Checks that CommandLineOptions.ParseCommandLine maps each start switch to its execution mode,
 * HPSA flag and device serial, in any letter case, and skips arguments it does not know.
 * ParseCommandLine leaves its results in static properties, so each test parses first and then
 * reads them back. A later parse must also clear what an earlier one set.
 */
using SydaRo.Utils;
using Xunit;
using Mode = SydaRo.Utils.CommandLineOptions.ExecutionModeType;

namespace SydaRo.Tests
{
    /// <summary>
    /// Every job starts in App.Application_Startup, which switches on the mode parsed here.
    /// </summary>
    public class CommandLineOptionsTests
    {
        [Theory]
        [InlineData("", Mode.OnScheduleForPC, false)]
        [InlineData("/ForDevice:CN12345678", Mode.OnScheduleForDevice, false)]
        [InlineData("/DeviceScanR6", Mode.WeeklyScanForR6, false)]
        [InlineData("/PreInstall", Mode.PreInstall, false)]
        [InlineData("/InstallActivate", Mode.InstallActivate, false)]
        [InlineData("/GetPCOIDForHPSA", Mode.GetPCOIDForHPSA, true)]
        [InlineData("/GetWarrantyForHPSA", Mode.GetWarrantyForHPSA, true)]
        [InlineData("/DeviceScanForHPSA", Mode.DeviceScanForHPSA, true)]
        public void EachStartSwitchSelectsItsJob(string commandLine, Mode expectedMode, bool expectedForHPSA)
        {
            // An empty command line is passed as an empty array, not as one empty argument, so the
            // first row checks that no argument at all selects OnScheduleForPC.
            CommandLineOptions.ParseCommandLine(commandLine.Length == 0 ? new string[0] : new[] { commandLine });

            Assert.Equal(expectedMode, CommandLineOptions.ExecutionMode);
            Assert.Equal(expectedForHPSA, CommandLineOptions.IsForHPSA);
        }

        [Fact]
        public void TaskSwitchesRoundTripThroughTheirTaskArguments()
        {
            // The device task's argument is built by Common.WarrantyTaskSwitch, the scan task's
            // by Common.DeviceScanSwitch; scheduled tasks may pass them in another case.
            CommandLineOptions.ParseCommandLine(new[] { "/fordevice:CN12345678AB" });
            Assert.Equal(Mode.OnScheduleForDevice, CommandLineOptions.ExecutionMode);
            Assert.Equal("CN12345678AB", CommandLineOptions.DeviceSerial);

            CommandLineOptions.ParseCommandLine(new[] { Common.DeviceScanSwitch.ToLowerInvariant() });
            Assert.Equal(Mode.WeeklyScanForR6, CommandLineOptions.ExecutionMode);
            // The serial from the first parse must not carry over into the second one.
            Assert.Null(CommandLineOptions.DeviceSerial);
        }

        [Fact]
        public void UnknownArgumentsAreIgnored()
        {
            // The unknown switch is skipped. The device switch still selects its mode even though
            // its serial holds a space; only the mode is checked.
            CommandLineOptions.ParseCommandLine(new[] { "/unknown", "/ForDevice:A B" });

            Assert.Equal(Mode.OnScheduleForDevice, CommandLineOptions.ExecutionMode);
        }
    }
}
