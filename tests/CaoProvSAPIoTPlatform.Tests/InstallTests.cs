/*
 * Registers the provider with ProviderInstaller.Commit, then has a CaoEngine start it by ProgId. A
 * good option gives a connected controller in a running ExeCOMServer that stops after Disconnect
 * and Dispose. A bad option throws and still lets the server stop. After Uninstall, the engine
 * gets a COM error instead of a controller.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using CAO;
using ORiN2.ManagedCaoProvBase;
using Xunit;

namespace CaoProvSAPIoTPlatform.Tests
{
    /// <summary>
    /// Install, then the start through the CAO engine stand-in, as a host asks for the ProgId.
    /// </summary>
    public class InstallTests
    {
        private const string ProgId = "CaoProv.SAP.IoTPlatform";

        [Fact]
        public void InstalledProviderStartsOnRequestAndUninstalledOneDoesNot()
        {
            var installer = new ProviderInstaller();
            installer.Commit(new Hashtable());
            var engine = new CaoEngine();

            var controller = (CaoManagedProvController)engine.AddController("ctrl", ProgId, "", Service.Option("install-device", "device.p12"));
            ExeCOMServer server = ExeCOMServer.Instance;
            Assert.NotNull(controller._clsSapIoTCtrl);
            Assert.True(server.IsRunning);
            controller.Disconnect();
            controller.Dispose();
            // The server does not stop at once, so the test polls for it.
            Assert.True(WaitUntilStopped(server));

            Assert.Throws<ArgumentException>(() => engine.AddController("ctrl", ProgId, "", "Hostname=localhost"));
            Assert.True(WaitUntilStopped(ExeCOMServer.Instance));

            installer.Uninstall(new Hashtable());
            var error = Assert.Throws<COMException>(() => engine.AddController("ctrl", ProgId, "", ""));
            // 0x80040154 is the COM class-not-registered result, expected once the registration is
            // removed.
            Assert.Equal(unchecked((int)0x80040154), error.ErrorCode);
        }

        /// <summary>
        /// Checks IsRunning every 100 ms, up to 50 times (about five seconds), and returns whether
        /// the server stopped.
        /// </summary>
        private static bool WaitUntilStopped(ExeCOMServer server)
        {
            for (int i = 0; i < 50 && server.IsRunning; i++)
                Thread.Sleep(100);
            return !server.IsRunning;
        }
    }
}
