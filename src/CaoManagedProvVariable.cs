/*
 * Provider variable that a client reads and writes by name. A name starting with "@" is a system
 * variable and any other name is a user variable, and each is checked against the controller's
 * static lookup maps for its parent object kind. FinalInitialize reads a capability and sensor ID
 * pair from the option string, stores it on the variable and pushes it into the controller's
 * connection object. Writing Value to a user variable under the controller applies that pair again
 * and publishes the value through SAPIoTController. Reading a system variable under the controller
 * returns the process's security protocol setting as text.
 */
using CAO;
using ORiN2.CAO.Provider.Utility;
using ORiN2.ManagedCaoProvBase;
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using static CaoProvSAPIoTPlatform.SAPIoTDefine;


namespace CaoProvSAPIoTPlatform
{
    /// <summary>
    /// Provider Variable
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class CaoManagedProvVariable : CaoManagedProvVariableBase
    {
        public CaoManagedProvVariable()
        {
        }
        /// <summary>
        /// Parent controller, or null when the parent is another object kind.
        /// </summary>
        CaoManagedProvController _provCtrl;
        /// <summary>
        /// Capability ID from the option string; empty when no option string was given.
        /// </summary>
        string _strCapabilityId;
        /// <summary>
        /// Sensor ID from the option string; empty when no option string was given.
        /// </summary>
        string _strSensorId;

        #region override methods of CaoManagedProvObjectBase

        /// <summary>
        /// Called by the base class with the creation name and option string. A blank option string
        /// means no ID pair, so both IDs become empty. A non-blank option string must supply both
        /// keys, or ArgumentException is thrown. Initialization then succeeds only when the name is
        /// registered for this parent kind or, for a user variable, when the creation name is not
        /// blank. Otherwise NotImplementedException is thrown.
        /// </summary>
        protected override void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
        {
            //Xml形式のStringをConnectProviderの個別Varの設定
            var optionParam = new OptionStringParser(bstrOption);
            // Both keys are read before the blank-option test, which then overrides them with
            // empty strings.
            var strCapabilityId = optionParam[OPTION_CAPABILITY_ALTERNATEID];
            var strSensorId = optionParam[OPTION_SENSOR_ALTERNATEID];
            // For example, an option string that has the capability key but not the sensor key
            // fails the second test and throws.
            if (string.IsNullOrWhiteSpace(bstrOption))
            {
                strCapabilityId = string.Empty;
                strSensorId = string.Empty;
            }
            else if (string.IsNullOrWhiteSpace(strCapabilityId) || string.IsNullOrWhiteSpace(strSensorId))
            {
                throw new ArgumentException();
            }

            // Only a variable under the controller is sent, so it alone keeps the controller.
            _provCtrl = parent as CaoManagedProvController;
            // The connection holds one pair of IDs for all its variables, so each variable keeps
            // its own and sets them again before each write.
            _strCapabilityId = strCapabilityId;
            _strSensorId = strSensorId;
            // The null-conditional skips this push when the parent is not a controller.
            _provCtrl?._clsSapIoTCtrl.SetVariableOption(strCapabilityId, strSensorId);

            // System names are looked up in systemVariableMap by parent kind and name.
            // GetObjectType throws InvalidOperationException for any other parent kind.
            if (this.Name.StartsWith("@"))
            {
                //System Variable
                var di = new SystemVariableInfo(this.GetObjectType(), this.Name);
                if (CaoManagedProvController.systemVariableMap.ContainsKey(di))
                {
                    return;
                }
            }
            else
            {
                //User Variable
                var di = new UserVariableInfo(this.GetObjectType(), this.Name);
                if (CaoManagedProvController.userVariableMap.ContainsKey(di))
                {
                    return;
                }
                else if (!string.IsNullOrEmpty(bstrName) && !string.IsNullOrWhiteSpace(bstrName))
                {
                    return;
                }
            }

            // Reached for an unregistered system name, or for an unregistered user name with a
            // blank creation name.
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected override void DisposeManagedObjects()
        {
        }

        protected override void DisposeUnmanagedObjects()
        {
        }

        #endregion


        #region overrideproperties of CaoManagedProvVariableBase

        public override int Attribute
        {
            get
            {
                return 0;
            }
        }

        public override string Help
        {
            get
            {
                return string.Empty;
            }
        }

        public override int Microsecond
        {
            get
            {
                throw new NotImplementedException("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Both get and set branch on the "@" prefix, using the same test as FinalInitialize.
        /// </summary>
        public override object Value
        {
            get
            {
                object objVal = null;

                if (this.Name.StartsWith("@"))
                {
                    //System Variable
                    objVal = this.GetSystemVariableValue();
                }
                else
                {
                    //User Variable
                    objVal = this.GetUserVariableValue();
                }
                return ManagedCaoProvUtility.ConvertDecimalToCy(objVal);
            }
            set
            {
                if (this.Name.StartsWith("@"))
                {
                    //System Variable
                    this.PutSystemVariableValue(value);
                }
                else
                {
                    //User Variable
                    this.PutUserVariableValue(value);
                }
            }
        }
        #endregion


        #region private methods

        // Objectの種別
        private ParentObjectType GetObjectType()
        {
            // Maps the parent's runtime type to ParentObjectType. Any other parent type throws
            // InvalidOperationException, which then comes out of initialization, reads and writes.
            if (this.Parent is CaoManagedProvController)
                return ParentObjectType.Controller;
            else if (this.Parent is CaoManagedProvTask)
                return ParentObjectType.Task;
            else if (this.Parent is CaoManagedProvRobot)
                return ParentObjectType.Robot;
            else if (this.Parent is CaoManagedProvExtension)
                return ParentObjectType.Extension;
            else if (this.Parent is CaoManagedProvFile)
                return ParentObjectType.File;

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Returns the lookup key only when the name is registered for this parent kind; otherwise
        /// it throws NotImplementedException.
        /// </summary>
        private SystemVariableInfo GetSystemVariableInfo()
        {
            var si = new SystemVariableInfo(this.GetObjectType(), this.Name);
            if (!CaoManagedProvController.systemVariableMap.ContainsKey(si))
            {
                throw new NotImplementedException();
            }
            return si;
        }

        private UserVariableInfo GetUserVariableInfo()
        {
            UserVariableInfo ui = new UserVariableInfo(this.GetObjectType(), this.Name);
            if (!CaoManagedProvController.userVariableMap.ContainsKey(ui))
            {
                // When the exact name is not registered, the wildcard PUT_CONTROL ("*") entry for
                // the same parent kind is tried. This lets one map entry cover every user name
                // under that parent.
                ui = new UserVariableInfo(this.GetObjectType(), PUT_CONTROL);
                if (!CaoManagedProvController.userVariableMap.ContainsKey(ui))
                {
                    throw new NotImplementedException();
                }
            }
            return ui;
        }

        private object GetSystemVariableValue()
        {
            var si = this.GetSystemVariableInfo();
            // The name is upper-cased, so "@security_protocoltype" also matches
            // SECURITY_PROTOCOLTYPE below.
            var sName = si.Name.ToUpper();

            var bFlag = false;
            object objVal = null;
            switch (si.ParentObject)
            {
                case ParentObjectType.Controller:
                    // ControllerObject System Variable取得
                    if (sName == SECURITY_PROTOCOLTYPE)
                    {
                        // Returns the process-wide ServicePointManager.SecurityProtocol flags as
                        // their enum text, for example "Tls12".
                        objVal = global::System.Net.ServicePointManager.SecurityProtocol.ToString();
                    }
                    else
                    {
                        bFlag = true;
                    }
                    break;
                case ParentObjectType.Extension:
                    bFlag = true;
                    break;
                case ParentObjectType.File:
                    bFlag = true;
                    break;
                case ParentObjectType.Robot:
                    bFlag = true;
                    break;
                case ParentObjectType.Task:
                    bFlag = true;
                    break;
                default:
                    bFlag = true;
                    break;
            }
            // bFlag marks every case that has no handler, and all of those throw
            // NotImplementedException.
            if (bFlag)
            {
                throw new NotImplementedException();
            }
            return objVal;
        }

        //　ユーザ変数取得
        private object GetUserVariableValue()
        {
            UserVariableInfo ui = this.GetUserVariableInfo();
            var sName = ui.Name.ToUpper();
            var bFlag = false;
            object objVal = null;
            switch (ui.ParentObject)
            {
                case ParentObjectType.Controller:
                    bFlag = true;
                    break;
                case ParentObjectType.Extension:
                    bFlag = true;
                    break;
                case ParentObjectType.File:
                    bFlag = true;
                    break;
                case ParentObjectType.Robot:
                    bFlag = true;
                    break;
                case ParentObjectType.Task:
                    bFlag = true;
                    break;
                default:
                    bFlag = true;
                    break;
            }
            if (bFlag)
            {
                throw new NotImplementedException();
            }
            return objVal;
        }
        // システム変数書込
        private void PutSystemVariableValue(object value)
        {
            var si = this.GetSystemVariableInfo();
            var sName = si.Name.ToUpper();

            var bFlag = false;
            switch (si.ParentObject)
            {
                case ParentObjectType.Controller:
                    bFlag = true;
                    break;
                case ParentObjectType.Extension:
                    bFlag = true;
                    break;
                case ParentObjectType.File:
                    bFlag = true;
                    break;
                case ParentObjectType.Robot:
                    bFlag = true;
                    break;
                case ParentObjectType.Task:
                    bFlag = true;
                    break;
                default:
                    bFlag = true;
                    break;
            }
            if (bFlag)
            {
                throw new NotImplementedException();
            }
        }

        // ユーザ変数書き込み
        private void PutUserVariableValue(object value)
        {
            var ui = this.GetUserVariableInfo();
            var sName = ui.Name.ToUpper();

            var bFlag = false;
            switch (ui.ParentObject)
            {
                case ParentObjectType.Controller:
                    // Only a parent controller with a created connection object publishes;
                    // otherwise the write throws NotImplementedException.
                    if (_provCtrl._clsSapIoTCtrl != null) 
                    {
                        // This must come before PublishMessage, because CheckMessage reads the IDs
                        // from the connection's stored parameters to build the payload.
                        _provCtrl._clsSapIoTCtrl.SetVariableOption(_strCapabilityId, _strSensorId);
                        _provCtrl._clsSapIoTCtrl.PublishMessage(value);
                    }
                    else 
                    {
                        bFlag = true;
                    }
                    break;
                case ParentObjectType.Extension:
                    bFlag = true;
                    break;
                case ParentObjectType.File:
                    bFlag = true;
                    break;
                case ParentObjectType.Robot:
                    bFlag = true;
                    break;
                case ParentObjectType.Task:
                    bFlag = true;
                    break;
                default:
                    bFlag = true;
                    break;
            }
            if (bFlag)
            {
                throw new NotImplementedException();
            }
        }

        #endregion
    }
}
