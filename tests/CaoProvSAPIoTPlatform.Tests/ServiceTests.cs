/*
 * Runs the provider end to end against a local service whose run directory holds a secret, device
 * certificates and a measures.jsonl log. Each test connects with options from Service.Option,
 * writes a variable value, then polls the log through Service.WaitForRecord for a body holding a
 * fresh Guid, so records from earlier runs cannot match. Over MQTT a Sink collects controller
 * messages to check the acknowledgement event. Over HTTPS a body the service refuses must come
 * back as an exception.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using CAOPROVLib;
using ORiN2.ManagedCaoProvBase;
using Xunit;

namespace CaoProvSAPIoTPlatform.Tests
{
    /// <summary>
    /// End to end against stubs/sapiot, which the README's test command starts first.
    /// </summary>
    public class ServiceTests
    {
        private const string MeasureOption = "CapabilityAlternateID=cap,SensorAlternateID=sensor";

        [Theory]
        [InlineData("0", "false")]
        [InlineData("1", "false")]
        [InlineData("2", "true")]
        public void MqttMeasureReachesTheServiceAndItsAcknowledgementComesBack(string qos, string eventDisable)
        {
            // Each row uses its own AlternateID, so one row cannot match another row's records or
            // ack/ description.
            string id = "mqtt-qos" + qos;
            var controller = new CaoManagedProvController();
            var sink = new Sink();
            controller.Advise(sink);
            controller.Connect("ctrl", Service.Option(id, "device.p12") + ",QoS=" + qos + ",@EventDisable=" + eventDisable);

            var protocol = controller.AddVariable("@SECURITY_PROTOCOLTYPE", "");
            // The system variable reports the process's ServicePointManager.SecurityProtocol as
            // text.
            Assert.Equal(ServicePointManager.SecurityProtocol.ToString(), protocol.Value);

            string value = Guid.NewGuid().ToString("N");
            controller.AddVariable("temperature", MeasureOption).Value = value;
            Assert.Equal("{\"capabilityAlternateId\": \"cap\", \"sensorAlternateId\": \"sensor\", \"measures\":[[\"" + value + "\"]] }",
                Service.WaitForRecord("mqtt", id, value));

            CaoManagedProvMessageBase message;
            if (eventDisable == "false")
            {
                // Waits up to ten seconds for the event, then expects number 1, description ack/
                // plus the ID, and the Guid inside its value.
                Assert.True(sink.Messages.TryTake(out message, 10000));
                Assert.Equal(1, message.Number);
                Assert.Equal("ack/" + id, message.Description);
                Assert.Contains(value, (string)message.Value);
            }
            else
            {
                Assert.False(sink.Messages.TryTake(out message, 2000));
            }

            controller.Disconnect();
            // Disconnect releases the controller's transport.
            Assert.Null(controller._clsSapIoTCtrl);
        }

        [Fact]
        public void HttpsMeasureIsPostedAndARefusedBodyFails()
        {
            string id = "https-device";
            var controller = new CaoManagedProvController();
            controller.Connect("ctrl", Service.Option(id, "device.pem") + ",Protocol=2");

            string value = "{\"t\":\"" + Guid.NewGuid().ToString("N") + "\"}";
            var temperature = controller.AddVariable("temperature", MeasureOption);
            // A variable made later keeps its own IDs and does not change those of the first.
            var raw = controller.AddVariable("raw", "");
            temperature.Value = value;
            Assert.Equal("{\"capabilityAlternateId\": \"cap\", \"sensorAlternateId\": \"sensor\", \"measures\":[" + value + "] }",
                Service.WaitForRecord("https", id, value));

            // raw has no capability or sensor IDs, so "not json" is sent as plain trimmed text.
            // The post fails with this exact message.
            var error = Assert.ThrowsAny<Exception>(() => raw.Value = "not json");
            Assert.Equal("HTTP PostRequest Failed.", error.Message);
            controller.Disconnect();
        }

        private class Sink : _ICaoProvControllerEvents
        {
            /// <summary>
            /// A BlockingCollection lets the test wait for a message with a timeout.
            /// </summary>
            public readonly BlockingCollection<CaoManagedProvMessageBase> Messages = new BlockingCollection<CaoManagedProvMessageBase>();

            public void OnMessage(CaoManagedProvMessageBase pICaoProvMess)
            {
                Messages.Add(pICaoProvMess);
            }
        }
    }

    /// <summary>
    /// Reaches the files that stubs/sapiot/start.sh writes under stubs/sapiot/run.
    /// </summary>
    internal static class Service
    {
        /// <summary>
        /// Found once, when Service is first used, by searching upward from the test binaries'
        /// folder.
        /// </summary>
        private static readonly string RunDir = FindRunDir();

        public static string Option(string alternateId, string certificate)
        {
            // SecretKey comes from the run directory's secret file, trimmed of surrounding
            // whitespace; the certificate is a file name inside that directory.
            return "AlternateID=" + alternateId + ",Hostname=localhost,SecretKey=" + File.ReadAllText(Path.Combine(RunDir, "secret")).Trim() +
                ",Certificate=" + Path.Combine(RunDir, certificate);
        }

        /// <summary>
        /// The body that the service recorded for the device over the given protocol and that
        /// contains the text; fails after ten seconds without one.
        /// </summary>
        public static string WaitForRecord(string via, string alternateId, string text)
        {
            var json = new JavaScriptSerializer();
            // Rereads the whole log every 200 ms, up to 50 times (about ten seconds), because the
            // record may appear only after the value is set.
            for (int i = 0; i < 50; i++)
            {
                foreach (string line in File.ReadAllLines(Path.Combine(RunDir, "measures.jsonl")))
                {
                    // Each line is one JSON object whose via, id and body fields are strings; a
                    // line missing one of them would throw on lookup.
                    var record = json.Deserialize<Dictionary<string, string>>(line);
                    if (record["via"] == via && record["id"] == alternateId && record["body"].Contains(text))
                        return record["body"];
                }
                Thread.Sleep(200);
            }
            throw new TimeoutException("The service recorded no measure containing " + text);
        }

        private static string FindRunDir()
        {
            // Walks from the base directory through each parent until one holds stubs/sapiot/run.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string run = Path.Combine(dir.FullName, "stubs", "sapiot", "run");
                if (Directory.Exists(run))
                    return run;
            }
            throw new DirectoryNotFoundException("stubs/sapiot/run: start stubs/sapiot/start.sh first");
        }
    }
}
