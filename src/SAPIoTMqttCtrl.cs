/*
 * MQTT transport. Connect imports the client certificate into the current user's store and opens a
 * TLS 1.2 connection on port 8883, using the AlternateId as client ID. It then derives the publish
 * and acknowledgement topics from that ID. When EventDisable is "false" in any case, it also
 * subscribes to the acknowledgement topic and forwards each incoming message to
 * SAPIoTController.ReceiveMessage. PublishMessage wraps the value with CheckMessage and publishes
 * it at the configured QoS, first reconnecting if the client is not connected.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Net.Security;
using ORiN2.CAO.Provider.Utility;
using static CaoProvSAPIoTPlatform.SAPIoTDefine;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using uPLibrary.Networking.M2Mqtt.Utility;



namespace CaoProvSAPIoTPlatform
{
    class SAPIoTMqttCtrl : SAPIoTCtrlBase
    {
        /// <summary>
        /// Null until Connect succeeds, and null again after Disconnect.
        /// </summary>
        MqttClient _mqttClient;
        String _strPublishTopic;
        String _strSubscribeTopic;
        /// <summary>
        /// True only when EventDisable equals "false" ignoring case; null or any other text leaves
        /// receiving off.
        /// </summary>
        private bool IsReceive
        {
            get;
            set;
        }

        public SAPIoTMqttCtrl(SAPIoTController sapCtrl, SAPIoTDefine.ConnectParam param) : base(sapCtrl, param)
        {
            this._mqttClient = null;
            this._strPublishTopic = string.Empty;
            this._strSubscribeTopic = string.Empty;
            if (string.Compare(this._connectParam.EventDisable, "false", true) == 0)
            {
                IsReceive = true;
            }
        }

        //Check the NwConnection Status
        public bool IsConnected()
        {
            return this._mqttClient != null && this._mqttClient.IsConnected;
        }


        #region disconnect

        /// <summary>
        /// Errors from unsubscribe or disconnect are swallowed, and the client is dropped either
        /// way. Disconnect therefore does not throw and leaves the object ready for Connect.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                if (this._mqttClient != null)
                {
                    if (IsReceive)
                    {
                        String[] topics = { this._strSubscribeTopic };
                        this._mqttClient.Unsubscribe(topics);

                    }
                    this._mqttClient.Disconnect();
                    this._mqttClient = null;
                }
            }
            catch (Exception)
            {
                this._mqttClient = null;
            }
        }
        #endregion

        #region  connect

        public override void Connect()
        {
            try
            {
                #region  ClientAuth properties

                // SecretKey is the password of the certificate file, and each Connect adds the
                // certificate to the CurrentUser My store.
                var certificateInfo = new X509Certificate2(_connectParam.CertPath, _connectParam.SecretKey);
                X509Store x509Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                x509Store.Open(OpenFlags.ReadWrite);
                x509Store.Add(certificateInfo);
                x509Store.Close();

                #endregion

                // The arguments are the host, the port, TLS on, the CA certificate, the client
                // certificate and the TLS version.
                this._mqttClient = new MqttClient(_connectParam.Hostname, SAPIoTDefine.MQTT_PORT, true,
                    new X509Certificate(), certificateInfo, MqttSslProtocols.TLSv1_2);
                this._mqttClient.ProtocolVersion = MqttProtocolVersion.Version_3_1_1;

                // Connect returns the broker's connect return code, and any non-zero value fails.
                if (this._mqttClient.Connect(_connectParam.AlternateId) != 0)
                {
                    throw new Exception();
                }

                // Topics are set only after a successful connect; for example, AlternateId d1
                // gives measures/d1 and ack/d1.
                this._strPublishTopic = string.Format(SAPIoTDefine.MQTT_PUBLISH_TOPIC, this._connectParam.AlternateId);
                this._strSubscribeTopic = string.Format(SAPIoTDefine.MQTT_SUBSCRIBE_TOPIC, this._connectParam.AlternateId);

                if (IsReceive)
                {
                    SetReceiveSetting();
                }
            }
            catch (Exception)
            {
                // Any failure, including certificate loading, comes out as the fixed connect
                // message.
                throw new Exception(SAPIoTErrorDefine.E_EXCEPTION_FAILED_CONNECT_MQTT);
            }
        }
        #endregion

        #region  put propety

        /// <summary>
        /// Same unwrapping as the HTTPS transport: the first inner exception of the
        /// AggregateException is rethrown.
        /// </summary>
        public override void PublishMessage(object objValue)
        {
            try
            {
                var strMsg = CheckMessage(objValue);

                this.SendMessageAsync(strMsg).Wait();
            }
            catch (AggregateException expAggregate)
            {
                foreach (var exp in expAggregate.InnerExceptions)
                {
                    throw exp;
                }
            }
            catch (Exception)
            {
                throw new Exception(SAPIoTErrorDefine.E_EXCEPTION_FAILED_PUBLISH_MQTT);
            }
        }

        private async System.Threading.Tasks.Task SendMessageAsync(String strData)
        {
            try
            {
                if (IsConnected() == false)
                {
                    // A dropped connection is replaced by a full Disconnect and Connect, which
                    // also imports the certificate again and resubscribes.
                    ReConnect();
                }

                // Qos must parse as a byte, such as "1"; a null or non-numeric value throws and
                // becomes the publish failure message.
                var byQos = byte.Parse(this._connectParam.Qos);

                // The message is published without the retain flag.
                await System.Threading.Tasks.Task.Run
                    (() => { return this._mqttClient.Publish(this._strPublishTopic, System.Text.Encoding.UTF8.GetBytes(strData), byQos, false); });

            }
            catch (Exception)
            {
                throw new Exception(SAPIoTErrorDefine.E_EXCEPTION_FAILED_PUBLISH_MQTT);
            }
        }


        private void ReConnect()
        {
            Disconnect();
            Connect();
        }
        public void SetReceiveSetting()
        {
            try
            {
                String[] topics = { this._strSubscribeTopic };

                var byQos = (byte)int.Parse(this._connectParam.Qos);
                var qosLevels = new byte[] { byQos };
                this._mqttClient.Subscribe(topics, qosLevels);
                // The handler is attached after subscribing, on the new client that each Connect
                // creates.
                this._mqttClient.MqttMsgPublishReceived += MqttClient_MqttMsgPublishReceived;
            }
            catch (Exception)
            {
                throw new Exception(SAPIoTErrorDefine.E_EXCEPTION_FAILED_SUBSCRIBE_MQTT);
            }
        }

        private void MqttClient_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
        {
            try
            {
                var strData = System.Text.Encoding.UTF8.GetString(e.Message);
                // Passes message type 1, the topic, the local receive time and the UTF-8 decoded
                // text.
                this._sapController.ReceiveMessage(1, e.Topic, DateTime.Now, strData);
            }
            catch (Exception)
            {
                // This runs on the MQTT client's thread, where an exception would end the process,
                // so an acknowledgement that cannot be forwarded is dropped.
            }
        }
        #endregion
    }
}
