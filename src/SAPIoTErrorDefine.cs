/*
 * Fixed messages for the exceptions the transports throw when a connect, post, publish, subscribe
 * or receive step fails. Callers see these texts in place of the underlying exception.
 */
namespace CaoProvSAPIoTPlatform
{
    public static class SAPIoTErrorDefine
    {
        public static readonly string E_ARGUMENTEXCEPTION = "Represents one or more errors that occur during application execution.";

        public static readonly string E_EXCEPTION_FAILED_CONNECT_HTTP = "HTTP Connection Failed.";
        public static readonly string E_EXCEPTION_FAILED_POST_HTTP = "HTTP PostRequest Failed.";
        public static readonly string E_EXCEPTION_FAILED_CONNECT_MQTT = "MQTT Connection Failed.";
        public static readonly string E_EXCEPTION_FAILED_PUBLISH_MQTT = "MQTT Publish Failed.";
        public static readonly string E_EXCEPTION_FAILED_SUBSCRIBE_MQTT = "MQTT Subscribe Failed.";
        public static readonly string E_EXCEPTION_FAILED_RECEIVE = "Receive error.";

    }
}
