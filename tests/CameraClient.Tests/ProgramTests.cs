/*
 * Runs Program.Main and NetworkProbe against addresses set through the DefaultAddress setting,
 * recording every connection status raised meanwhile. Dispose removes the handler and empties the
 * setting. The Main test finds the report dialog with a timer, reads its text label and closes it
 * so that Main can return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SybeRel.PtpInterface;
using SybeRel.PtpInterface.PtpConstants;
using TelriRo.Properties;
using Xunit;

// PtpInterface's state, and the stand-in camera's, is process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CameraClient.Tests
{
    // The test host's first argument is no address the device accepts, so each run reaches the
    // ping of the DefaultAddress setting, which the tests point at this machine.
    public class ProgramTests : IDisposable
    {
        private readonly List<ConnectionStatus> statuses = new List<ConnectionStatus>();

        public ProgramTests()
        {
            PtpInterface.ConnectionStatusChanged += statuses.Add;
        }

        public void Dispose()
        {
            PtpInterface.ConnectionStatusChanged -= statuses.Add;
            // Emptying the setting keeps a loopback address from carrying over into the next test.
            Settings.Default["DefaultAddress"] = "";
        }

        [Fact]
        public void StartReportsTheCameraInAMessageDialog()
        {
            Settings.Default["DefaultAddress"] = "127.0.0.1";
            string report = null;
            // A WinForms Timer ticks on the UI thread inside the modal loop of ShowDialog, so it
            // can close the dialogs that would otherwise block Main.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                var dialog = Application.OpenForms.OfType<MessageDialog>().FirstOrDefault();
                if (dialog == null)
                    return;
                report = dialog.Controls["labText"].Text;
                timer.Stop();
                dialog.Close();
            };
            timer.Start();

            // Main is private, hence NonPublic. Any exception it throws arrives wrapped in
            // TargetInvocationException.
            typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);

            Assert.Contains("Simulated Camera", report);
            Assert.Contains("Support: Supported", report);
        }

        [Fact]
        public void RefusedAddressFallsBackToThePingOfTheSetAddress()
        {
            Settings.Default["DefaultAddress"] = "127.0.0.1";

            Assert.True(NetworkProbe.TryConnectToServer());
            Assert.Equal(ConnectionStatus.Connected, statuses.Last());
        }

        [Fact]
        public void SetAddressThatAnswersPingButNotTheDeviceFails()
        {
            Settings.Default["DefaultAddress"] = "127.0.0.2";

            Assert.False(NetworkProbe.TryConnectToServer());
            Assert.Equal(ConnectionStatus.Disconnected, statuses.Last());
            Assert.DoesNotContain(ConnectionStatus.Connected, statuses);
        }
    }
}
