/*
 * Holds the provider controller and a single transport object, chosen at Connect as HTTPS or MQTT
 * from the protocol setting. Publish and ID-setting calls are forwarded to that transport.
 * Messages the transport receives go back to the controller's ReceiveDeviceClient. Connect must
 * run before PublishMessage or SetVariableOption, because both dereference _clsAccessCtrl;
 * Disconnect checks it for null.
 */
using System;

namespace CaoProvSAPIoTPlatform
{
    public class SAPIoTController
    {
        public CaoManagedProvController clsProvCtrl;

        public SAPIoTCtrlBase _clsAccessCtrl;

        #region Initialize

        public SAPIoTController(CaoManagedProvController mainThreadController)
        {
            this.clsProvCtrl = mainThreadController;
        }

        #endregion

        #region Create Connection

        /// <summary>
        /// Any protocol value that does not parse to 2 (HTTPS), including empty or unknown text,
        /// falls back to MQTT.
        /// </summary>
        public void Connect(SAPIoTDefine.ConnectParam param)
        {
            int nProtocol;
            // The comparison is by integer value. For example, "02" parses to 2 and selects HTTPS,
            // while "1" or "abc" selects MQTT.
            if (int.TryParse(param.Protocol, out nProtocol) && nProtocol == int.Parse(SAPIoTDefine.PROTOCOL_HTTPS))
            {
                _clsAccessCtrl = new SAPIoTHttpCtrl(this, param);
            }
            else
            {
                _clsAccessCtrl = new SAPIoTMqttCtrl(this, param);
            }
            _clsAccessCtrl.Connect();
        }

        #endregion

        #region Message

        public void PublishMessage(object objValue)
        {
            _clsAccessCtrl.PublishMessage(objValue);
        }

        public void SetVariableOption(string strCapaId, string strSensorId)
        {
            _clsAccessCtrl.SetVariableOption(strCapaId, strSensorId);
        }

        /// <summary>
        /// The arguments are reordered for the controller: the message text comes before the time,
        /// and the topic comes last.
        /// </summary>
        public void ReceiveMessage(int nMessageType, string strTopic, DateTime dtTime, string strReceiveMsg)
        {
            //TYPE(応答または通知)、トピック(alternateId)、受信時間、受信内容
            this.clsProvCtrl.ReceiveDeviceClient(nMessageType, strReceiveMsg, dtTime, strTopic);
        }

        #endregion


        #region  disconnect

        public void Disconnect()
        {
            if (_clsAccessCtrl != null)
            {
                _clsAccessCtrl.Disconnect();
            }
        }
        #endregion
    }
}
