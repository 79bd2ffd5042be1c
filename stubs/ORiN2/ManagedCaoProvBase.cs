// Stand-in for the CAO host library's managed provider base classes (ORiN2.ManagedCaoProvBase),
// written from what the provider in src/ overrides and what a CAO engine calls on it.
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace ORiN2.ManagedCaoProvBase
{
    /// <summary>
    /// Root of every provider object: its name, its parent and its disposal.
    /// </summary>
    public abstract class CaoManagedProvBase : IDisposable
    {
        /// <summary>
        /// Set by ExeCOMServer on the objects it makes, so that disposing one releases it.
        /// </summary>
        internal Action Released;

        public string Name { get; internal set; }

        public CaoManagedProvBase Parent { get; internal set; }

        protected abstract void DisposeManagedObjects();

        protected abstract void DisposeUnmanagedObjects();

        public void Dispose()
        {
            DisposeManagedObjects();
            DisposeUnmanagedObjects();
            Action released = Released;
            Released = null;
            released?.Invoke();
        }
    }

    public abstract class CaoManagedProvObjectBase : CaoManagedProvBase
    {
        public abstract int Attribute { get; }

        public abstract string Help { get; }

        /// <summary>
        /// Called by the parent's Add method once Name and Parent are set.
        /// </summary>
        protected internal virtual void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
        {
        }

        internal T Add<T>(T child, string name, string option) where T : CaoManagedProvObjectBase
        {
            child.Name = name;
            child.Parent = this;
            child.FinalInitialize(name, option, this);
            return child;
        }
    }

    /// <summary>
    /// An object that holds variables: the controller, extensions, files, robots and tasks.
    /// </summary>
    public abstract class CaoManagedProvVariableHolderBase : CaoManagedProvObjectBase
    {
        protected abstract object FinalExecute(string bstrCommand, object vntParam);

        public abstract object get_VariableNames(string bstrOption);

        protected abstract CaoManagedProvVariableBase CreateVariable(string name, string option);

        public object VariableNames
        {
            get { return get_VariableNames(""); }
        }

        public CaoManagedProvVariableBase AddVariable(string name, string option)
        {
            return Add(CreateVariable(name, option), name, option);
        }
    }

    public abstract class CaoManagedProvControllerBase : CaoManagedProvVariableHolderBase
    {
        private readonly Dictionary<int, CAOPROVLib._ICaoProvControllerEvents> _sinks =
            new Dictionary<int, CAOPROVLib._ICaoProvControllerEvents>();
        private int _nextCookie;

        protected abstract void FinalConnect(string bstrName, string bstrOption);
        protected abstract void FinalDisconnect();
        public abstract object get_CommandNames(string bstrOption);
        public abstract object get_ExtensionNames(string bstrOption);
        public abstract object get_FileNames(string bstrOption);
        public abstract object get_RobotNames(string bstrOption);
        public abstract object get_TaskNames(string bstrOption);
        protected abstract CaoManagedProvCommandBase CreateCommand(string name, string option);
        protected abstract CaoManagedProvExtensionBase CreateExtension(string name, string option);
        protected abstract CaoManagedProvFileBase CreateFile(string name, string option);
        protected abstract CaoManagedProvRobotBase CreateRobot(string name, string option);
        protected abstract CaoManagedProvTaskBase CreateTask(string name, string option);

        public void Connect(string bstrName, string bstrOption)
        {
            Name = bstrName;
            FinalConnect(bstrName, bstrOption);
        }

        public void Disconnect()
        {
            FinalDisconnect();
        }

        public CaoManagedProvCommandBase AddCommand(string name, string option)
        {
            return Add(CreateCommand(name, option), name, option);
        }

        public CaoManagedProvExtensionBase AddExtension(string name, string option)
        {
            return Add(CreateExtension(name, option), name, option);
        }

        public CaoManagedProvFileBase AddFile(string name, string option)
        {
            return Add(CreateFile(name, option), name, option);
        }

        public CaoManagedProvRobotBase AddRobot(string name, string option)
        {
            return Add(CreateRobot(name, option), name, option);
        }

        public CaoManagedProvTaskBase AddTask(string name, string option)
        {
            return Add(CreateTask(name, option), name, option);
        }

        /// <summary>
        /// Connection-point style: the sink gets every OnMessage until Unadvise is called with the
        /// returned cookie.
        /// </summary>
        public int Advise(CAOPROVLib._ICaoProvControllerEvents sink)
        {
            lock (_sinks)
            {
                _sinks[++_nextCookie] = sink;
                return _nextCookie;
            }
        }

        public void Unadvise(int cookie)
        {
            lock (_sinks)
            {
                _sinks.Remove(cookie);
            }
        }

        /// <summary>
        /// Calls OnMessage of each advised sink; lOption is passed by the provider and not read here.
        /// </summary>
        protected void FireOnMessage(CaoManagedProvMessageBase message, int lOption)
        {
            List<CAOPROVLib._ICaoProvControllerEvents> sinks;
            lock (_sinks)
            {
                sinks = new List<CAOPROVLib._ICaoProvControllerEvents>(_sinks.Values);
            }
            foreach (CAOPROVLib._ICaoProvControllerEvents sink in sinks)
            {
                sink.OnMessage(message);
            }
        }

        /// <summary>
        /// Removes what RegasmRegisterLocalServer wrote; the ProgId is found under the class ID.
        /// </summary>
        public static void RegasmUnregisterLocalServer(Type type)
        {
            string classKey = @"CLSID\" + type.GUID.ToString("B").ToUpperInvariant();
            using (RegistryKey progIdKey = Registry.ClassesRoot.OpenSubKey(classKey + @"\ProgID"))
            {
                string progId = progIdKey == null ? null : progIdKey.GetValue("") as string;
                if (progId != null)
                    Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
            }
            Registry.ClassesRoot.DeleteSubKeyTree(classKey, false);
        }
    }

    public abstract class CaoManagedProvOutprocessControllerBase : CaoManagedProvControllerBase
    {
        /// <summary>
        /// Registers the type as a COM local server: HKCR\&lt;ProgId&gt;\CLSID, and HKCR\CLSID\{guid}
        /// with ProgID and LocalServer32, the path of the server's executable.
        /// </summary>
        public static void RegasmRegisterLocalServer(Type type, string progId, string description)
        {
            string clsid = type.GUID.ToString("B").ToUpperInvariant();
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(progId))
            {
                key.SetValue("", description);
                using (RegistryKey clsidKey = key.CreateSubKey("CLSID"))
                    clsidKey.SetValue("", clsid);
            }
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + clsid))
            {
                key.SetValue("", description);
                using (RegistryKey progIdKey = key.CreateSubKey("ProgID"))
                    progIdKey.SetValue("", progId);
                using (RegistryKey serverKey = key.CreateSubKey("LocalServer32"))
                    serverKey.SetValue("", type.Assembly.Location);
            }
        }
    }

    public abstract class CaoManagedProvCommandBase : CaoManagedProvObjectBase
    {
        public abstract void Cancel();
        public abstract object Execute(int lOption);
        public abstract object ID { get; set; }
        public abstract object Parameters { get; set; }
        public abstract int State { get; }
        public abstract int Timeout { get; set; }
    }

    public abstract class CaoManagedProvExtensionBase : CaoManagedProvVariableHolderBase
    {
        public abstract object ID { get; set; }
    }

    public abstract class CaoManagedProvFileBase : CaoManagedProvVariableHolderBase
    {
        public abstract void Copy(string bstrName, string bstrOption);
        public abstract object DateCreated { get; }
        public abstract object DateLastAccessed { get; }
        public abstract object DateLastModified { get; }
        public abstract void Delete(string bstrOption);
        public abstract object ID { get; set; }
        public abstract void Move(string bstrName, string bstrOption);
        public abstract string Path { get; }
        public abstract string Run(string bstrOption);
        public abstract int Size { get; }
        public abstract string Type { get; }
        public abstract object Value { get; set; }
        public abstract object get_FileNames(string bstrOption);
        protected abstract CaoManagedProvFileBase CreateFile(string name, string option);

        public CaoManagedProvFileBase AddFile(string name, string option)
        {
            return Add(CreateFile(name, option), name, option);
        }
    }

    public abstract class CaoManagedProvRobotBase : CaoManagedProvVariableHolderBase
    {
        public abstract void Accelerate(int lAxis, float fAccel, float fDecel);
        public abstract void Change(string bstrName);
        public abstract void Chuck(string bstrOption);
        public abstract void Drive(int lNo, float fMov, string bstrOpt);
        public abstract void GoHome();
        public abstract void Halt(string bstrOption);
        public abstract void Hold(string bstrOption);
        public abstract object ID { get; set; }
        public abstract void Move(int lComp, object vntPose, string bstrOpt);
        public abstract void Rotate(object vntRotSuf, float fDeg, object vntPivot, string bstrOpt);
        public abstract void Speed(int lAxis, float fSpeed);
        public abstract void Unchuck(string bstrOption);
        public abstract void Unhold(string bstrOption);
    }

    public abstract class CaoManagedProvTaskBase : CaoManagedProvVariableHolderBase
    {
        public abstract void Delete(string bstrOption);
        public abstract string FileName { get; }
        public abstract object ID { get; set; }
        public abstract void Start(int lMode, string bstrOption);
        public abstract void Stop(int lMode, string bstrOption);
    }

    public abstract class CaoManagedProvVariableBase : CaoManagedProvObjectBase
    {
        public abstract int Microsecond { get; }
        public abstract object Value { get; set; }
    }

    public abstract class CaoManagedProvMessageBase : CaoManagedProvBase
    {
        public abstract void Clear();
        public abstract void Reply(object vntData);
        public abstract object DateTime { get; }
        public abstract string Description { get; }
        public abstract string Destination { get; }
        public abstract int Number { get; }
        public abstract string Source { get; }
        public abstract object Value { get; }
    }
}
