// Stand-in for the M2Mqtt client library: the members the provider calls, as a real MQTT 3.1.1 client
// over TcpClient and SslStream (the given client certificate; the server is checked against the
// machine's trusted roots), written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Messages;
using uPLibrary.Networking.M2Mqtt.Utility;

namespace uPLibrary.Networking.M2Mqtt
{
    public enum MqttProtocolVersion
    {
        Version_3_1_1 = 4,
    }

    public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);

    public class MqttClient
    {
        private const byte CONNECT = 1, CONNACK = 2, PUBLISH = 3, PUBACK = 4, PUBREC = 5, PUBREL = 6,
            PUBCOMP = 7, SUBSCRIBE = 8, SUBACK = 9, UNSUBSCRIBE = 10, UNSUBACK = 11, PINGREQ = 12, DISCONNECT = 14;
        private const int KeepAliveSeconds = 60;
        private const int AckTimeoutMilliseconds = 30000;

        private readonly string _host;
        private readonly int _port;
        private readonly bool _secure;
        private readonly X509Certificate _clientCertificate;
        private readonly MqttSslProtocols _sslProtocol;
        private readonly object _sendLock = new object();
        // Acknowledgements received, keyed by packet type and packet identifier.
        private readonly Dictionary<int, byte[]> _acks = new Dictionary<int, byte[]>();
        private TcpClient _tcp;
        private Stream _stream;
        private Timer _ping;
        private int _packetId;

        /// <summary>
        /// caCert is not read: the server is checked against the machine's trusted roots.
        /// </summary>
        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert,
            X509Certificate clientCert, MqttSslProtocols sslProtocol)
        {
            _host = brokerHostName;
            _port = brokerPort;
            _secure = secure;
            _clientCertificate = clientCert;
            _sslProtocol = sslProtocol;
        }

        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;

        public MqttProtocolVersion ProtocolVersion { get; set; } = MqttProtocolVersion.Version_3_1_1;

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Opens the connection with a clean session and returns the CONNACK return code (0: accepted).
        /// </summary>
        public byte Connect(string clientId)
        {
            _tcp = new TcpClient(_host, _port);
            byte[] connack;
            try
            {
                _stream = _tcp.GetStream();
                if (_secure)
                {
                    SslStream ssl = new SslStream(_stream, false);
                    ssl.AuthenticateAsClient(_host, new X509CertificateCollection { _clientCertificate },
                        (SslProtocols)_sslProtocol, true);
                    _stream = ssl;
                }

                List<byte> body = new List<byte>();
                AddString(body, "MQTT");
                body.Add((byte)ProtocolVersion);
                body.Add(0x02);
                AddId(body, KeepAliveSeconds);
                AddString(body, clientId);
                Send(CONNECT << 4, body);

                byte header;
                connack = ReadPacket(out header);
                if (header >> 4 != CONNACK || connack.Length != 2)
                    throw new IOException("No CONNACK from " + _host);
            }
            catch
            {
                Close();
                throw;
            }
            if (connack[1] != 0)
            {
                Close();
                return connack[1];
            }

            IsConnected = true;
            new Thread(ReadLoop) { IsBackground = true }.Start();
            // PINGREQ goes out every 30 s (60 × 500 ms) whatever the traffic, and ReadLoop drops
            // the PINGRESP. M2Mqtt instead closes the connection when PINGRESP does not come; here
            // only a failed write closes it.
            _ping = new Timer(_ => Ping(), null, KeepAliveSeconds * 500, KeepAliveSeconds * 500);
            return 0;
        }

        /// <summary>
        /// Publishes and, at QoS 1 or 2, returns once the broker has acknowledged the message.
        /// </summary>
        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            ushort id = qosLevel > 0 ? NextId() : (ushort)0;
            List<byte> body = new List<byte>();
            AddString(body, topic);
            if (qosLevel > 0)
                AddId(body, id);
            body.AddRange(message);
            Send((PUBLISH << 4) | (qosLevel << 1) | (retain ? 1 : 0), body);

            // M2Mqtt's Publish queues the message, returns its identifier at once and reports
            // delivery through MqttMsgPublished. This one blocks in WaitAck for up to 30 s per
            // acknowledgement and throws IOException on timeout or when the connection closes.
            if (qosLevel == 1)
            {
                WaitAck(PUBACK, id);
            }
            else if (qosLevel == 2)
            {
                WaitAck(PUBREC, id);
                Send((PUBREL << 4) | 0x02, IdBody(id));
                WaitAck(PUBCOMP, id);
            }
            return id;
        }

        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            ushort id = NextId();
            List<byte> body = IdBody(id);
            for (int i = 0; i < topics.Length; i++)
            {
                AddString(body, topics[i]);
                body.Add(qosLevels[i]);
            }
            Send((SUBSCRIBE << 4) | 0x02, body);
            // M2Mqtt returns from Subscribe at once and reports the grant through
            // MqttMsgSubscribed. Here the call waits for SUBACK and throws on a 0x80 code, matched
            // to topics[i - 2] because the body starts with two identifier bytes.
            byte[] suback = WaitAck(SUBACK, id);
            for (int i = 2; i < suback.Length; i++)
            {
                if (suback[i] == 0x80)
                    throw new IOException("Subscription refused: " + topics[i - 2]);
            }
            return id;
        }

        public ushort Unsubscribe(string[] topics)
        {
            ushort id = NextId();
            List<byte> body = IdBody(id);
            foreach (string topic in topics)
                AddString(body, topic);
            Send((UNSUBSCRIBE << 4) | 0x02, body);
            WaitAck(UNSUBACK, id);
            return id;
        }

        public void Disconnect()
        {
            try
            {
                Send(DISCONNECT << 4, new List<byte>());
            }
            finally
            {
                Close();
            }
        }

        private void Close()
        {
            IsConnected = false;
            _ping?.Dispose();
            _stream?.Dispose();
            _tcp?.Close();
            lock (_acks)
            {
                Monitor.PulseAll(_acks);
            }
        }

        private void Ping()
        {
            try
            {
                Send(PINGREQ << 4, new List<byte>());
            }
            catch (Exception)
            {
                Close();
            }
        }

        private void ReadLoop()
        {
            try
            {
                while (true)
                {
                    byte header;
                    byte[] body = ReadPacket(out header);
                    int type = header >> 4;
                    if (type == PUBLISH)
                    {
                        Received(header, body);
                    }
                    else if (type == PUBREL)
                    {
                        Send(PUBCOMP << 4, new List<byte> { body[0], body[1] });
                    }
                    else if (type == PUBACK || type == PUBREC || type == PUBCOMP || type == SUBACK || type == UNSUBACK)
                    {
                        lock (_acks)
                        {
                            _acks[(type << 16) | (body[0] << 8) | body[1]] = body;
                            Monitor.PulseAll(_acks);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The connection was closed or broke.
            }
            finally
            {
                Close();
            }
        }

        private void Received(byte header, byte[] body)
        {
            int qos = (header >> 1) & 0x03;
            int topicLength = (body[0] << 8) | body[1];
            string topic = Encoding.UTF8.GetString(body, 2, topicLength);
            int offset = 2 + topicLength;
            if (qos > 0)
            {
                Send((qos == 1 ? PUBACK : PUBREC) << 4, new List<byte> { body[offset], body[offset + 1] });
                offset += 2;
            }
            byte[] message = new byte[body.Length - offset];
            Array.Copy(body, offset, message, 0, message.Length);
            try
            {
                // Unlike M2Mqtt's separate dispatch thread, the handler runs on the reader thread,
                // so a slow handler also holds back the acknowledgements that Publish and
                // Subscribe wait for. A QoS 2 message is handed on when its PUBLISH arrives, not
                // after PUBREL.
                MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(topic, message));
            }
            catch (Exception)
            {
                // A failing handler must not stop the reader.
            }
        }

        private byte[] WaitAck(int type, ushort id)
        {
            int key = (type << 16) | id;
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(AckTimeoutMilliseconds);
            lock (_acks)
            {
                byte[] body;
                while (!_acks.TryGetValue(key, out body))
                {
                    TimeSpan left = deadline - DateTime.UtcNow;
                    if (!IsConnected || left <= TimeSpan.Zero)
                        throw new IOException("No acknowledgement from " + _host);
                    Monitor.Wait(_acks, left);
                }
                _acks.Remove(key);
                return body;
            }
        }

        private ushort NextId()
        {
            return (ushort)(Interlocked.Increment(ref _packetId) % 65535 + 1);
        }

        private void Send(int header, List<byte> body)
        {
            List<byte> packet = new List<byte> { (byte)header };
            int length = body.Count;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                packet.Add(length > 0 ? (byte)(digit | 0x80) : digit);
            } while (length > 0);
            packet.AddRange(body);
            lock (_sendLock)
            {
                _stream.Write(packet.ToArray(), 0, packet.Count);
                _stream.Flush();
            }
        }

        private byte[] ReadPacket(out byte header)
        {
            header = ReadByte();
            int length = 0;
            int multiplier = 1;
            byte digit;
            do
            {
                digit = ReadByte();
                length += (digit & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((digit & 0x80) != 0);

            byte[] body = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = _stream.Read(body, read, length - read);
                if (n <= 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return body;
        }

        private byte ReadByte()
        {
            int value = _stream.ReadByte();
            if (value < 0)
                throw new EndOfStreamException();
            return (byte)value;
        }

        private static List<byte> IdBody(ushort id)
        {
            List<byte> body = new List<byte>();
            AddId(body, id);
            return body;
        }

        private static void AddId(List<byte> body, int value)
        {
            body.Add((byte)(value >> 8));
            body.Add((byte)(value & 0xFF));
        }

        private static void AddString(List<byte> body, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            AddId(body, bytes.Length);
            body.AddRange(bytes);
        }
    }
}
