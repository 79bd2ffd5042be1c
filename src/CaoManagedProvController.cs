/*
 * Implements the COM-registered controller that links a device to an IoT platform. FinalConnect
 * parses the option string into a ConnectParam, fills defaults, validates it and hands it to a new
 * SAPIoTController, while ReceiveDeviceClient turns incoming device data into CAO messages raised
 * through FireOnMessage. Two static dictionaries, built once by the first controller constructed,
 * hold the known system and user variables; the extension, file, robot and task classes read
 * systemVariableMap as well. SystemVariableInfo and UserVariableInfo serve as the dictionary keys
 * and compare by parent object type and upper-cased name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;

using ORiN2.CAO.Provider.Utility;
using ORiN2.ManagedCaoProvBase;

namespace CaoProvSAPIoTPlatform
{
    [Serializable]
    [ComVisible(true)]
    [Guid("93459c37-01a8-46d8-a4b9-8a9b2798475e")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("CaoProv.SAP.IoTPlatform")]
    [ComSourceInterfaces(typeof(CAOPROVLib._ICaoProvControllerEvents))]
    public class CaoManagedProvController : CaoManagedProvOutprocessControllerBase
    {
        /// <summary>
        /// Static, so every controller and the child objects' get_VariableNames share it. Each key
        /// maps to itself, so a lookup with a fresh SystemVariableInfo returns the stored instance.
        /// It stays null until the first constructor runs.
        /// </summary>
        public static Dictionary<SystemVariableInfo, SystemVariableInfo> systemVariableMap;
        /// <summary>
        /// Has the same shape as systemVariableMap but holds user variables; get_VariableNames
        /// lists its entries only when they are not PUT_CONTROL.
        /// </summary>
        public static Dictionary<UserVariableInfo, UserVariableInfo> userVariableMap;

        /// <summary>
        /// Created in FinalConnect only after the parameters pass validation, and set back to null
        /// by FinalDisconnect.
        /// </summary>
        public SAPIoTController _clsSapIoTCtrl;
        public CaoManagedProvController()
        {
            // The null checks make the maps load only once: later instances reuse the dictionaries
            // the first one filled.
            if (systemVariableMap == null)
            {
                systemVariableMap = new Dictionary<SystemVariableInfo, SystemVariableInfo>();
                InitializeSystemVariableMap();
            }

            if (userVariableMap == null)
            {
                userVariableMap = new Dictionary<UserVariableInfo, UserVariableInfo>();
                InitializeUserVariableMap();
            }
        }

        /// <summary>
        /// Uses indexer assignment rather than Add. Adding a name equal to an existing one (same
        /// parent, same letters ignoring case) therefore replaces the entry instead of throwing.
        /// </summary>
        private void AddSystemVariable(ParentObjectType type, string name)
        {
            SystemVariableInfo info = new SystemVariableInfo(type, name);
            systemVariableMap[info] = info;
        }

        private void InitializeSystemVariableMap()
        {
            try
            {
                ParentObjectType type = ParentObjectType.Controller;
                // Each inner array holds one name in element 0; only that element is read, so
                // extra elements would be ignored.
                string[][] arr = new string[][] {
                    new string[]{ SAPIoTDefine.SECURITY_PROTOCOLTYPE }
                };
                for (int i = 0; i < arr.Length; i++)
                {
                    AddSystemVariable(type, arr[i][0]);
                }
            }
            catch (Exception e)
            {
                // Any failure leaves the constructor as an ArgumentException carrying only the
                // original message. One example is a null name reaching SystemVariableInfo's
                // hashing.
                throw new ArgumentException(e.Message);
            }
        }

        private void AddUserVariable(ParentObjectType type, string name)
        {
            UserVariableInfo info = new UserVariableInfo(type, name);
            userVariableMap[info] = info;
        }

        private void InitializeUserVariableMap()
        {
            try
            {
                ParentObjectType type = ParentObjectType.Controller;
                // Seeds PUT_CONTROL under the controller. get_VariableNames filters matching names
                // back out, so the map knows the entry without it being listed.
                string[][] arr = new string[][] { 
                    new string[]{ SAPIoTDefine.PUT_CONTROL} 
                };
                for (int i = 0; i < arr.Length; i++)
                {
                    AddUserVariable(type, arr[i][0]);
                }
            }
            catch (Exception e)
            {
                throw new ArgumentException(e.Message);
            }
        }

        /// <summary>
        /// Runs under regasm at registration time and registers the class as an out-of-process
        /// local server under the ProgId also declared in the attributes above.
        /// </summary>
        [ComRegisterFunction]
        static internal void RegisterFunction(Type type)
        {
            // The core of this function is implemented in the base class.
            CaoManagedProvOutprocessControllerBase.RegasmRegisterLocalServer(
                type, "CaoProv.SAP.IoTPlatform", "SAP Cloud IoT Platform Provider"
                );
        }

        /// <summary>
        /// Reverses RegisterFunction when regasm unregisters the assembly.
        /// </summary>
        [ComUnregisterFunction]
        static internal void UnregisterFunction(Type type)
        {
            // The core of this function is implemented in the base class.
            CaoManagedProvControllerBase.RegasmUnregisterLocalServer(type);
        }

        protected override void FinalConnect(string bstrName, string bstrOption)
        {
            try
            {

                SAPIoTDefine.ConnectParam connectParam = new SAPIoTDefine.ConnectParam();

                // Each option key is read from bstrOption. The four connection credentials must
                // come from here, while protocol, timeout, QoS and event settings may be left out
                // and are defaulted below.
                OptionStringParser optString = new OptionStringParser(bstrOption);

                connectParam.AlternateId = optString[SAPIoTDefine.OPTION_ALTID];
                connectParam.Hostname = optString[SAPIoTDefine.OPTION_HOSTNAME];
                connectParam.SecretKey = optString[SAPIoTDefine.OPTION_SECRET];
                connectParam.CertPath = optString[SAPIoTDefine.OPTION_CERT];

                connectParam.Protocol = optString[SAPIoTDefine.OPTION_PROTOCOL];
                connectParam.RequestTimeOut = optString[SAPIoTDefine.OPTION_TIMEOUT];
                connectParam.Qos = optString[SAPIoTDefine.OPTION_QOS];
                connectParam.EventDisable = optString[SAPIoTDefine.OPTION_EVENTDISABLE];

                // Defaults must be filled before validation. Otherwise an option string without a
                // protocol would fail int.TryParse in CheckSetParamater and the connection would
                // be rejected.
                SetDefaultParam(ref connectParam);

                // Only the credentials are checked for blank values here; a value made only of
                // spaces counts as missing.
                if (string.IsNullOrWhiteSpace(connectParam.AlternateId) ||
                    string.IsNullOrWhiteSpace(connectParam.Hostname) ||
                    string.IsNullOrWhiteSpace(connectParam.SecretKey) ||
                    string.IsNullOrWhiteSpace(connectParam.CertPath))
                    throw new ArgumentException();

                if (!CheckSetParamater(connectParam))
                    throw new ArgumentException();

                // The certificate path must name an existing file; a directory path fails
                // File.Exists and is rejected as well.
                if (!File.Exists(connectParam.CertPath))
                    throw new ArgumentException();

                // The new SAPIoTController receives this controller. The field is assigned before
                // Connect runs, so it holds the instance even when Connect throws.
                _clsSapIoTCtrl = new SAPIoTController(this);

                _clsSapIoTCtrl.Connect(connectParam);
            }
            catch (ArgumentException e)
            {
                // Argument errors are rethrown as new ArgumentExceptions with the same message,
                // and anything else as a plain Exception, so callers see only those two types.
                throw new ArgumentException(e.Message);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Wraps one received item as a CaoManagedProvMessage and raises it to CAO clients. The
        /// message number is nMessageType, its value is the received text, its time is dtTime and
        /// its description is strCmdName; source and destination are empty.
        /// </summary>
        public void ReceiveDeviceClient(int nMessageType, string bstrReceiveMessage, 
                                         DateTime dtTime, string strCmdName)
        {
            try
            {
                CaoManagedProvMessage message = new CaoManagedProvMessage(nMessageType,
                    bstrReceiveMessage, dtTime, strCmdName);
                FireOnMessage(message, 0);

            }
            catch (Exception)
            {
                // A bare throw passes the exception on with its stack trace intact.
                throw;
            }
        }

        protected override void FinalDisconnect()
        {
            try
            {
                // Disconnect runs before the field is cleared, so a later FinalConnect starts from
                // a new SAPIoTController.
                _clsSapIoTCtrl.Disconnect();
                _clsSapIoTCtrl = null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected override void DisposeManagedObjects()
        {
        }

        protected override void DisposeUnmanagedObjects()
        {
        }

        public override int Attribute
        {
            // No attribute flags are reported; Help likewise returns an empty string.
            get { return 0; }
        }

        protected override object FinalExecute(string command, object data)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override string Help
        {
            get { return ""; }
        }

        public override object get_CommandNames(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override object get_ExtensionNames(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override object get_FileNames(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override object get_RobotNames(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override object get_TaskNames(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Lists controller-level names from both maps in dictionary enumeration order. Names whose
        /// upper-cased form equals PUT_CONTROL are left out, so that user variable does not appear
        /// in the listing.
        /// </summary>
        public override object get_VariableNames(string bstrOption)
        {
            List<string> lstrName = new List<string>();
            foreach (SystemVariableInfo info in systemVariableMap.Keys)
            {
                if (info.ParentObject == ParentObjectType.Controller)
                    lstrName.Add(info.Name);
            }
            foreach (UserVariableInfo info in userVariableMap.Keys)
            {
                if (info.ParentObject == ParentObjectType.Controller && !info.Name.ToUpper().Equals(SAPIoTDefine.PUT_CONTROL))
                    lstrName.Add(info.Name);
            }


            return lstrName.ToArray();
        }

        /// <summary>
        /// Each Create method ignores name and option and returns a fresh object, so requests for
        /// different names yield interchangeable instances.
        /// </summary>
        protected override CaoManagedProvCommandBase CreateCommand(string name, string option)
        {
            return new CaoManagedProvCommand();
        }

        protected override CaoManagedProvExtensionBase CreateExtension(string name, string option)
        {
            return new CaoManagedProvExtension();
        }

        protected override CaoManagedProvFileBase CreateFile(string name, string option)
        {
            return new CaoManagedProvFile();
        }

        protected override CaoManagedProvRobotBase CreateRobot(string name, string option)
        {
            return new CaoManagedProvRobot() ;
        }

        protected override CaoManagedProvTaskBase CreateTask(string name, string option)
        {
           return new CaoManagedProvTask();
        }

        protected override CaoManagedProvVariableBase CreateVariable(string name, string option)
        {
            return new CaoManagedProvVariable();
        }

        /// <summary>
        /// Returns false on any invalid option. Protocol must parse to 1 or 2. Protocol 1 checks
        /// QoS between QOS_LEVEL_0 and QOS_LEVEL_2 and requires EventDisable to be "true" or
        /// "false". Any other value checks only that the timeout is an integer no lower than
        /// TIMEOUT_MINVALUE.
        /// </summary>
        private bool CheckSetParamater(SAPIoTDefine.ConnectParam param)
        {
            // nValue is reused: it holds the protocol first, then the QoS or the timeout.
            int nValue = 0;
            bool bValue = true;

            // int.TryParse accepts surrounding spaces and a sign, so " 2" or "+2" pass as protocol
            // 2, while "2.0" fails.
            if (!int.TryParse(param.Protocol, out nValue))
                return false;
            if (nValue < int.Parse(SAPIoTDefine.PROTOCOL_MQTT) ||
                nValue > int.Parse(SAPIoTDefine.PROTOCOL_HTTPS))
                return false;

            // Compares the parsed number, so a protocol such as "01" is checked as MQTT too.
            if (nValue == int.Parse(SAPIoTDefine.PROTOCOL_MQTT))
            {
                if (!int.TryParse(param.Qos, out nValue))
                    return false;

                if (nValue < int.Parse(SAPIoTDefine.QOS_LEVEL_0) ||
                   nValue > int.Parse(SAPIoTDefine.QOS_LEVEL_2))
                    return false;

                // bool.TryParse ignores case and surrounding spaces, so "TRUE" or " false" pass,
                // but "1" or "yes" make the check fail.
                if (!bool.TryParse(param.EventDisable, out bValue))
                    return false;
            }
            else
            {
                // This branch covers the non-MQTT protocol. QoS and EventDisable are not examined
                // here, just as the timeout is not examined for MQTT.
                if (!int.TryParse(param.RequestTimeOut, out nValue))
                    return false;

                if (nValue < SAPIoTDefine.TIMEOUT_MINVALUE)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Passed by ref so the defaults land in the caller's connectParam. Only null or empty
        /// fields are replaced: a protocol of three spaces stays as it is and later fails the
        /// int.TryParse check.
        /// </summary>
        private void SetDefaultParam(ref SAPIoTDefine.ConnectParam param)
        {
            if (string.IsNullOrEmpty(param.Protocol))
                param.Protocol = SAPIoTDefine.DEFAULT_PARAM_PROTOCOL;

            if (string.IsNullOrEmpty(param.Qos))
                param.Qos = SAPIoTDefine.DEFAULT_PARAM_QOS;

            if (string.IsNullOrEmpty(param.RequestTimeOut))
                param.RequestTimeOut = SAPIoTDefine.DEFAULT_PARAM_TIMEOUT;

            if (string.IsNullOrEmpty(param.EventDisable))
                param.EventDisable = SAPIoTDefine.DEFAULT_PARAM_EVENT;
        }
    }


    /// <summary>
    /// Key type for systemVariableMap. Two instances are equal when the parent type matches and the
    /// names match ignoring case, for example (Controller, "abc") and (Controller, "ABC"). Name
    /// must not be null, since Equals, GetHashCode and CompareTo all call ToUpper on it.
    /// </summary>
    [ComVisible(false)]
    public class SystemVariableInfo : System.IComparable<SystemVariableInfo>
    {
        private string _name;
        private ParentObjectType _parentObject;

        public SystemVariableInfo(
            ParentObjectType parent,
            string name)
        {
            _parentObject = parent;
            _name = name;
        }

        public ParentObjectType ParentObject
        {
            get { return _parentObject; }
        }

        public string Name
        {
            get { return _name; }
        }

        //以下をオーバーライドすると,ハッシュのキーとして使用が可能になる.
        public override bool Equals(object obj)
        {
            SystemVariableInfo target = obj as SystemVariableInfo;
            if (target == null)
            {
                return false;
            }
            else
            {
                return (this.ParentObject == target.ParentObject)
                    && (this.Name.ToUpper() == target.Name.ToUpper())
                    ;
            }
        }

        /// <summary>
        /// Built from the same two parts that Equals compares, so equal keys hash alike: both names
        /// above give the key string Controller, a tab, then ABC.
        /// </summary>
        public override int GetHashCode()
        {
            string key = string.Format("{0}\t{1}"
                                       , this.ParentObject
                                       , this.Name.ToUpper()
                                       );
            return key.GetHashCode();
        }

        //以下をオーバーライドすると,CompareToによる並び替えが可能になる.
        public int CompareTo(SystemVariableInfo other)
        {
            // Sorts by the enum order of ParentObject first, and by upper-cased name only within
            // the same parent; other must not be null.
            int ret = this.ParentObject.CompareTo(other.ParentObject);
            if (ret == 0)
            {
                ret = this.Name.ToUpper().CompareTo(other.Name.ToUpper());
            }
            return ret;
        }
    }


    /// <summary>
    /// Key type for userVariableMap, with the same equality, hashing and ordering rules as
    /// SystemVariableInfo.
    /// </summary>
    [ComVisible(false)]
    public class UserVariableInfo : System.IComparable<UserVariableInfo>
    {
        private string _name;
        private ParentObjectType _parentObject;

        public UserVariableInfo(
            ParentObjectType parent,
            string name)
        {
            _parentObject = parent;
            _name = name;
        }

        public ParentObjectType ParentObject
        {
            get { return _parentObject; }
        }

        public string Name
        {
            get { return _name; }
        }

        //以下をオーバーライドすると,ハッシュのキーとして使用が可能になる.
        public override bool Equals(object obj)
        {
            UserVariableInfo target = obj as UserVariableInfo;
            if (target == null)
            {
                return false;
            }
            else
            {
                return (this.ParentObject == target.ParentObject)
                    && (this.Name.ToUpper() == target.Name.ToUpper())
                    ;
            }
        }

        public override int GetHashCode()
        {
            string key = string.Format("{0}\t{1}"
                                       , this.ParentObject
                                       , this.Name.ToUpper()
                                       );
            return key.GetHashCode();
        }

        //以下をオーバーライドすると,CompareToによる並び替えが可能になる.
        public int CompareTo(UserVariableInfo other)
        {
            int ret = this.ParentObject.CompareTo(other.ParentObject);
            if (ret == 0)
            {
                ret = this.Name.ToUpper().CompareTo(other.Name.ToUpper());
            }
            return ret;
        }
    }

}
