// Stand-in for the CAO engine (namespace CAO) and for what COM does when a CAO client asks it for a
// provider: the ProgId is looked up in the registry and its local server is started in this process.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using ORiN2.ManagedCaoProvBase;

namespace CAO
{
    public class CaoEngine
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
        private const int CO_E_SERVER_EXEC_FAILURE = unchecked((int)0x80080005);
        private static readonly TimeSpan ServerStartTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Takes a controller from the provider's local server, starting the server when none runs,
        /// and connects it; a controller that fails to connect is released. bstrMachine names a
        /// remote machine for DCOM: this stand-in serves this machine only.
        /// </summary>
        public CaoManagedProvControllerBase AddController(string bstrName, string bstrProvider, string bstrMachine, string bstrOption)
        {
            string clsid = ReadDefault(bstrProvider + @"\CLSID");
            string serverPath = clsid == null ? null : ReadDefault(@"CLSID\" + clsid + @"\LocalServer32");
            if (serverPath == null)
                throw new COMException("Class not registered: " + bstrProvider, REGDB_E_CLASSNOTREG);

            Guid classId = new Guid(clsid);
            CaoManagedProvControllerBase controller;
            lock (ExeCOMServer.Sync)
            {
                if (!IsServing(classId))
                {
                    StartServer(serverPath);
                    DateTime deadline = DateTime.UtcNow + ServerStartTimeout;
                    while (!IsServing(classId))
                    {
                        TimeSpan left = deadline - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero)
                            throw new COMException("Server execution failed: " + serverPath, CO_E_SERVER_EXEC_FAILURE);
                        Monitor.Wait(ExeCOMServer.Sync, left);
                    }
                }
                controller = (CaoManagedProvControllerBase)ExeCOMServer.Instance.CreateInstance();
            }

            try
            {
                controller.Connect(bstrName, bstrOption);
            }
            catch
            {
                controller.Dispose();
                throw;
            }
            return controller;
        }

        private static string ReadDefault(string keyName)
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyName))
            {
                return key == null ? null : key.GetValue("") as string;
            }
        }

        private static bool IsServing(Guid classId)
        {
            ExeCOMServer server = ExeCOMServer.Instance;
            return server != null && server.IsRunning && server.ClassType.GUID == classId;
        }

        /// <summary>
        /// Runs the server's entry point as COM starts a local server, with "-Embedding".
        /// </summary>
        private static void StartServer(string serverPath)
        {
            Assembly server = Assembly.LoadFrom(serverPath);
            Thread thread = new Thread(() =>
            {
                try
                {
                    server.EntryPoint.Invoke(null, new object[] { new string[] { "-Embedding" } });
                }
                catch (TargetInvocationException e)
                {
                    Console.Error.WriteLine(e.InnerException);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
