/*
 * Shared constants and the connection-parameter struct: option keys, defaults, protocol codes, URL
 * and topic templates, curl header lines and the payload format used by CheckMessage.
 */
using System;

namespace CaoProvSAPIoTPlatform
{
    public class SAPIoTDefine
    {
        /// <summary>
        /// Every field is a string, including numeric settings such as timeout and QoS; each
        /// consumer parses or passes them as needed.
        /// </summary>
        public struct ConnectParam
        {
            public string AlternateId;
            public string Hostname;
            public string SecretKey;
            public string CertPath;
            public string Protocol;
            public string RequestTimeOut;
            public string Qos;
            public string EventDisable;
            public string CapaId;
            public string SensorId;
            public string PropName;
        }
        #region defineData

        //MQTT or HTTPS
        public const string PROTOCOL_MQTT = "1";
        /// <summary>
        /// Compared with Protocol by integer value in SAPIoTController.Connect.
        /// </summary>
        public const string PROTOCOL_HTTPS = "2";

        public static readonly string QOS_LEVEL_0 = "0";
        public static readonly string QOS_LEVEL_1 = "1";
        public static readonly string QOS_LEVEL_2 = "2";

        /// <summary>
        /// The default protocol "1" equals PROTOCOL_MQTT.
        /// </summary>
        public static readonly string DEFAULT_PARAM_PROTOCOL = "1";
        public static readonly string DEFAULT_PARAM_QOS = "0";
        public static readonly string DEFAULT_PARAM_TIMEOUT = "60";
        public static readonly string DEFAULT_PARAM_EVENT = "False";

        public static readonly string OPTION_ALTID = "AlternateID";
        public static readonly string OPTION_HOSTNAME = "Hostname";
        public static readonly string OPTION_SECRET = "SecretKey";
        public static readonly string OPTION_CERT = "Certificate";
        public static readonly string OPTION_PROTOCOL = "Protocol";
        public static readonly string OPTION_TIMEOUT = "RequestTimeOut";
        public static readonly string OPTION_QOS = "QoS";
        public static readonly string OPTION_EVENTDISABLE = "@EventDisable";

        public static readonly string OPTION_CAPABILITY_ALTERNATEID = "CapabilityAlternateID";
        public static readonly string OPTION_SENSOR_ALTERNATEID = "SensorAlternateID";

        public static readonly string PUT_LARGE_BRACKET = "{";
        public static readonly string PUT_MEDIUM_BRACKET = "[";
        public static readonly string PUT_NEWLINE_CR = "\r";
        public static readonly string PUT_NEWLINE_LF = "\n";
        public static readonly char OPTION_SPLIT = '.';
        public static readonly char OPTION_COLON = ':';
        public static readonly char OPTION_CANMA = ',';

        /// <summary>
        /// Wildcard user-variable name that GetUserVariableInfo falls back to when a name is not
        /// registered.
        /// </summary>
        public static readonly string PUT_CONTROL = "*";
        /// <summary>
        /// Compared with the upper-cased system variable name in GetSystemVariableValue.
        /// </summary>
        public const string SECURITY_PROTOCOLTYPE = "@SECURITY_PROTOCOLTYPE";

        public static readonly int POLLING_MAXVALUE = 3600;
        public static readonly int POLLING_MINVALUE = 1;

        public static readonly int TIMEOUT_MINVALUE = 0;

        public static readonly string HTTP_CONNECT_URL = "https://{0}/{1}/iot/core/api/v1/about";
        /// <summary>
        /// {0} is the host and {1} is the device AlternateId.
        /// </summary>
        public static readonly string HTTP_SEND_URL = "https://{0}/iot/gateway/rest/measures/{1}";
        /// <summary>
        /// These are complete header lines for curl's header list. "Expect:" with no value tells
        /// curl to send no Expect header.
        /// </summary>
        public static readonly string HTTP_POST_CONTENT_TYPE = "Content-Type:application/json";
        public static readonly string HTTP_POST_REQUEST = "Expect:";
        public static readonly string HTTP_GET_CONTENT_TYPE = "*/*";
        public static readonly string HTTP_GET_REQUEST = "Accept:";
        public static readonly string HTTP_SSL_TYPE = "PEM";

        /// <summary>
        /// HTTP 202 Accepted is the only status that counts as a successful post.
        /// </summary>
        public static readonly int HTTP_SEND_SUCCESS = 202;
        /// <summary>
        /// The connect check expects 401, so the unauthenticated GET passes when the server answers
        /// but refuses access.
        /// </summary>
        public static readonly int HTTP_COMMUNICATION_CHECK = 401;

        /// <summary>
        /// Standard port for MQTT over TLS.
        /// </summary>
        public static readonly int MQTT_PORT = 8883;
        /// <summary>
        /// {0} is the AlternateId, which gives per-device acknowledgement and publish topics.
        /// </summary>
        public static readonly string MQTT_SUBSCRIBE_TOPIC = "ack/{0}";
        public static readonly string MQTT_PUBLISH_TOPIC = "measures/{0}";

        /// <summary>
        /// CheckMessage follows this with "[", the measures array and "] }".
        /// </summary>
        public static readonly string MSG_FORMAT = "\"capabilityAlternateId\": \"{0}\", " + "\"sensorAlternateId\": \"{1}\", " + "\"measures\":";
        #endregion
    }
}
