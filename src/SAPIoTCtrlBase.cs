/*
 * Base for the transport classes. It holds the connection parameters and the owning
 * SAPIoTController, and it builds the JSON payload for a write. Connect, PublishMessage and
 * Disconnect do nothing here and are overridden by each transport. SetVariableOption writes the
 * capability and sensor IDs into the stored parameters, and CheckMessage reads them from there.
 */
using System;
using ORiN2.CAO.Provider.Utility;
using static CaoProvSAPIoTPlatform.SAPIoTDefine;

namespace CaoProvSAPIoTPlatform
{
    public class SAPIoTCtrlBase
    {
        /// <summary>
        /// ConnectParam is a struct held by value, so SetVariableOption changes only this object's
        /// copy.
        /// </summary>
        protected SAPIoTDefine.ConnectParam _connectParam;
        protected SAPIoTController _sapController;

        public SAPIoTCtrlBase(SAPIoTController sapCtrl, SAPIoTDefine.ConnectParam param)
        {
            _sapController = sapCtrl;
            _connectParam = param;
        }

        #region  connect

        public virtual void Connect()
        {
        }

        #endregion

        #region  put propety

        /// <summary>
        /// A non-string value throws a bare Exception. Without both IDs, the trimmed text is
        /// returned unchanged. Example with IDs c1 and s1: the input a"b becomes ["a\"b"], and the
        /// result is {"capabilityAlternateId": "c1", "sensorAlternateId": "s1",
        /// "measures":[["a\"b"]] }.
        /// </summary>
        public string CheckMessage(object objValue)
        {
            string sValue = string.Empty;

            if (objValue is string)
            {
                sValue = objValue as string;
            }
            else
            {
                throw new Exception();
            }

            string strMsg = sValue.Trim();
            if (!String.IsNullOrEmpty(_connectParam.CapaId) && !String.IsNullOrEmpty(_connectParam.SensorId))
            {
                // CR and LF are removed everywhere in the text, not only at its ends, so the
                // payload stays on one line.
                strMsg = strMsg.Replace(SAPIoTDefine.PUT_NEWLINE_CR, "").Replace(SAPIoTDefine.PUT_NEWLINE_LF, "");
                // Text that already starts with "{" or "[" is treated as JSON and inserted as it
                // is; anything else is quoted, its backslashes and quotes escaped, and wrapped as a
                // one-element array.
                if (strMsg.StartsWith(SAPIoTDefine.PUT_LARGE_BRACKET) == false && strMsg.StartsWith(SAPIoTDefine.PUT_MEDIUM_BRACKET) == false)
                {
                    strMsg = "[\"" + strMsg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"]";
                }
                strMsg = SAPIoTDefine.PUT_LARGE_BRACKET + string.Format(SAPIoTDefine.MSG_FORMAT,
                    _connectParam.CapaId, _connectParam.SensorId) + SAPIoTDefine.PUT_MEDIUM_BRACKET + strMsg + "] }";
            }
            return strMsg;
        }
        public virtual void SetVariableOption(string strCapaId, string strSensorId)
        {
            _connectParam.CapaId = strCapaId;
            _connectParam.SensorId = strSensorId;
        }

        public virtual void PublishMessage(object objValue)
        {
        }

        #endregion

        #region  disconnect

        public virtual void Disconnect()
        {
        }

        #endregion
    }
}
