/*
 * Starts a second fax service on its own port that reports version 9.0, points the shared client's
 * private XML-RPC proxy at it, and runs the main window's update check on a background thread. The
 * test thread meanwhile handles whichever window the check shows. The proxy URL is restored and
 * the service process killed in a finally block, so later tests talk to the usual service.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using CookComputing.XmlRpc;
using Welveno.Dialogs;
using Welveno.XMLRPC;
using Xunit;

namespace Welveno.Tests
{
    [Collection("Welveno")]
    public class UpdateCheckTests
    {
        private ProgramFixture program;

        public UpdateCheckTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// Runs the update check against a second fax service stand-in that offers version 9.0.
        /// </summary>
        private void checkAgainstNewerVersion(int port, string options, Action whileShown)
        {
            // The port, the offered version and any extra options go to faxserver.py on its
            // command line. Each test uses its own port.
            Process service = Process.Start(new ProcessStartInfo("python3",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "faxserver.py") + " --port " + port + " --version 9.0 " + options)
                {UseShellExecute = false, RedirectStandardError = true});
            // The client's private proxy field is read by reflection, so its URL can be swapped
            // and later restored.
            XmlRpcClientProtocol proxy = (XmlRpcClientProtocol) typeof(EvbeBexClient)
                .GetField("rpcClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(EvbeBexClient.Instance);
            string url = proxy.Url;
            try
            {
                // Polls until a TCP connection to the port succeeds, so the check does not run
                // before the service is listening.
                ProgramFixture.WaitFor(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
                proxy.Url = "http://localhost:" + port;
                // The check runs off the test thread because it opens windows that must be
                // answered from here. As a background thread it cannot keep the process alive.
                Thread check = new Thread(() => ProgramFixture.Call(program.Main, "checkForUpdates"));
                check.IsBackground = true;
                check.Start();
                whileShown();
            }
            finally
            {
                proxy.Url = url;
                service.Kill();
            }
        }

        [Fact]
        public void NewerOptionalVersionOffersTheDownloadAndComesBack()
        {
            checkAgainstNewerVersion(8181, "", () =>
            {
                NewVersionAvailableForm offer = ProgramFixture.WaitForVisible<NewVersionAvailableForm>();
                // The main window stays hidden while the offer is shown. Pressing Later brings it
                // back.
                Assert.False(program.Main.Visible);
                offer.Invoke((Action) ProgramFixture.Get<System.Windows.Forms.Button>(offer, "laterButton").PerformClick);
                ProgramFixture.WaitFor(() => program.Main.Visible);
            });
        }

        [Fact]
        public void NewerRequiredVersionAsksForTheUpgrade()
        {
            checkAgainstNewerVersion(8182, "--required", () =>
            {
                AutoUpgradeForm upgrade = ProgramFixture.WaitForVisible<AutoUpgradeForm>();
                Assert.False(program.Main.Visible);
                // Closing it would end Welveno, and the tests with it: it is hidden instead, and the
                // main window it disabled is given back.
                program.OnUi(() =>
                {
                    upgrade.Hide();
                    // Re-enabling and showing the main window leaves it able to take input, as it
                    // was before the check.
                    program.Main.Enabled = true;
                    program.Main.Show();
                });
            });
        }
    }
}
