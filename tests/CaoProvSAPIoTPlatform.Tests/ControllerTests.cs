/*
 * Checks, with no service running, that Connect refuses bad options before it keeps a transport,
 * that CheckMessage turns string text into a measures document, and which variable names each
 * object lists. The assembly attribute below turns off parallel runs for every test class in this
 * assembly, including InstallTests and ServiceTests.
 */
using System;
using System.Linq;
using CaoProvSAPIoTPlatform;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaoProvSAPIoTPlatform.Tests
{
    /// <summary>
    /// The rules that need no service: connect options, the measures document and variable names.
    /// </summary>
    public class ControllerTests
    {
        // Any existing file passes the certificate check; these options fail before connecting.
        private static readonly string ExistingFile = typeof(ControllerTests).Assembly.Location;

        [Theory]
        [InlineData("Hostname=localhost,SecretKey=s,Certificate={0}")]
        [InlineData("AlternateID=d,Hostname=localhost,SecretKey=s,Certificate={0},Protocol=3")]
        [InlineData("AlternateID=d,Hostname=localhost,SecretKey=s,Certificate={0},QoS=3")]
        [InlineData("AlternateID=d,Hostname=localhost,SecretKey=s,Certificate={0},@EventDisable=maybe")]
        [InlineData("AlternateID=d,Hostname=localhost,SecretKey=s,Certificate={0},Protocol=2,RequestTimeOut=-1")]
        [InlineData("AlternateID=d,Hostname=localhost,SecretKey=s,Certificate={0}.missing")]
        public void ConnectRefusesAMissingOrBadOption(string option)
        {
            var controller = new CaoManagedProvController();

            Assert.Throws<ArgumentException>(() => controller.Connect("ctrl", string.Format(option, ExistingFile)));
            // After a refused Connect the controller holds no transport.
            Assert.Null(controller._clsSapIoTCtrl);
        }

        /// <summary>
        /// Traced rows: " 21.5 " is trimmed and quoted inside a nested array. Object text is placed
        /// as it is. "[1,\r\n2]" loses its line break and becomes [1,2]. With empty capability and
        /// sensor IDs, the text is only trimmed and no document is built.
        /// </summary>
        [Theory]
        [InlineData("c", "s", " 21.5 ", "{\"capabilityAlternateId\": \"c\", \"sensorAlternateId\": \"s\", \"measures\":[[\"21.5\"]] }")]
        [InlineData("c", "s", "{\"t\":1}", "{\"capabilityAlternateId\": \"c\", \"sensorAlternateId\": \"s\", \"measures\":[{\"t\":1}] }")]
        [InlineData("c", "s", "[1,\r\n2]", "{\"capabilityAlternateId\": \"c\", \"sensorAlternateId\": \"s\", \"measures\":[[1,2]] }")]
        [InlineData("", "", " raw\ntext ", "raw\ntext")]
        public void CheckMessageWrapsTextAsAMeasuresDocument(string capability, string sensor, string value, string expected)
        {
            // A transport made from null and default connect parameters is enough to call
            // CheckMessage.
            var transport = new SAPIoTCtrlBase(null, new SAPIoTDefine.ConnectParam());
            transport.SetVariableOption(capability, sensor);

            Assert.Equal(expected, transport.CheckMessage(value));
        }

        [Fact]
        public void CheckMessageRefusesANonString()
        {
            var transport = new SAPIoTCtrlBase(null, new SAPIoTDefine.ConnectParam());

            // A double instead of a string must throw; any exception type passes.
            Assert.ThrowsAny<Exception>(() => transport.CheckMessage(21.5));
        }

        [Fact]
        public void ControllerListsItsSystemVariablesAndOthersListNone()
        {
            var controller = new CaoManagedProvController();

            // Only the controller lists @SECURITY_PROTOCOLTYPE; the task, file and extension list
            // nothing.
            Assert.Equal(new[] { "@SECURITY_PROTOCOLTYPE" }, (string[])controller.VariableNames);
            var task = controller.AddTask("task", "");
            Assert.Empty((string[])task.VariableNames);
            // A variable can be made under a task; only the controller's variables are sent.
            var count = task.AddVariable("count", "");
            // The assignment throws, not the AddVariable call before it.
            Assert.Throws<NotImplementedException>(() => count.Value = "1");
            Assert.Empty((string[])controller.AddFile("file", "").VariableNames);
            Assert.Empty((string[])controller.AddExtension("extension", "").VariableNames);
        }
    }
}
