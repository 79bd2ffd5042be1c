using System;
using System.Collections.Concurrent;
using CAO;
using CAOPROVLib;
using ORiN2.ManagedCaoProvBase;

namespace CaoHost
{
    /// <summary>
    /// Plays the CAO client: asks the engine for the provider by ProgId, reads its TLS setting,
    /// lists its variables, sends measures and prints the acknowledgements that come back.
    /// Usage: CaoHost.exe "controller option" "variable option" value...
    /// </summary>
    class Program : _ICaoProvControllerEvents
    {
        private readonly BlockingCollection<CaoManagedProvMessageBase> _messages = new BlockingCollection<CaoManagedProvMessageBase>();

        public void OnMessage(CaoManagedProvMessageBase pICaoProvMess)
        {
            _messages.Add(pICaoProvMess);
        }

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: CaoHost.exe \"controller option\" \"variable option\" value...");
                return 2;
            }
            Program host = new Program();
            CaoManagedProvControllerBase controller;
            try
            {
                controller = new CaoEngine().AddController("SAPIoT", "CaoProv.SAP.IoTPlatform", "", args[0]);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("connect failed: " + e.Message);
                return 1;
            }
            controller.Advise(host);
            Console.WriteLine("connected");
            Console.WriteLine("@SECURITY_PROTOCOLTYPE = " + controller.AddVariable("@SECURITY_PROTOCOLTYPE", "").Value);
            Console.WriteLine("variables: " + string.Join(", ", (string[])controller.VariableNames));

            CaoManagedProvVariableBase measure = controller.AddVariable("measure", args[1]);
            for (int i = 2; i < args.Length; i++)
            {
                measure.Value = args[i];
                Console.WriteLine("sent: " + args[i]);
            }

            // Acknowledgements come over MQTT only; wait a few seconds for one per value sent.
            CaoManagedProvMessageBase message;
            for (int i = 2; i < args.Length && host._messages.TryTake(out message, 3000); i++)
            {
                Console.WriteLine("OnMessage {0} {1}: {2}", message.Number, message.Description, message.Value);
            }

            controller.Disconnect();
            controller.Dispose();
            Console.WriteLine("disconnected");
            return 0;
        }
    }
}
