// Stand-in for the M2Mqtt client library's TLS settings (uPLibrary.Networking.M2Mqtt.Utility).
using System.Security.Authentication;

namespace uPLibrary.Networking.M2Mqtt.Utility
{
    /// <summary>
    /// TLS versions the client can ask for; each value is the matching SslProtocols value.
    /// </summary>
    public enum MqttSslProtocols
    {
        TLSv1_2 = SslProtocols.Tls12,
    }
}
