/*
 * Provides the file object created by the controller and by a file's own CreateFile, so files can
 * nest under files. Initialization and disposal do nothing, and the class keeps no fields. Child
 * variables are listed from the controller's static systemVariableMap, filtered to File entries,
 * and created through CreateVariable. Its file properties and operations, such as Copy, Move, Run,
 * Path and Value, throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using ORiN2.ManagedCaoProvBase;

namespace CaoProvSAPIoTPlatform
{
    /// <summary>
    /// Kept out of COM as a type of its own, unlike the controller and message classes.
    /// </summary>
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public class CaoManagedProvFile : CaoManagedProvFileBase
    {
        public CaoManagedProvFile()
        {
        }

        /// <summary>
        /// Ignores name, option and parent; nothing from them reaches the members below.
        /// </summary>
        protected override void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
        {
        }

        /// <summary>
        /// No fields are declared, so neither dispose hook has anything to release.
        /// </summary>
        protected override void DisposeManagedObjects()
        {
        }

        protected override void DisposeUnmanagedObjects()
        {
        }

        public override int Attribute
        {
            get
            {
                throw new global::System.NotImplementedException("The method or operation is not implemented.");
            }
        }

        public override void Copy(string bstrName, string bstrOption)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override object DateCreated
        {
            get
            {
                throw new global::System.NotImplementedException("The method or operation is not implemented.");
            }
        }

        public override object DateLastAccessed
        {
            get
            {
                throw new global::System.NotImplementedException("The method or operation is not implemented.");
            }
        }

        public override object DateLastModified
        {
            get
            {
                throw new global::System.NotImplementedException("The method or operation is not implemented.");
            }
        }

        public override void Delete(string bstrOption)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        protected override object FinalExecute(string bstrCommand, object vntParam)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override string Help
        {
            get
            {
                throw new global::System.NotImplementedException("The method or operation is not implemented.");
            }
        }

        public override object ID
        {
            get
            {
                throw new global::System.NotImplementedException("The method or operation is not implemented.");
            }
            set
            {
                throw new global::System.NotImplementedException("The method or operation is not implemented.");
            }
        }

        public override void Move(string bstrName, string bstrOption)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override string Path
        {
            get
            {
                throw new global::System.NotImplementedException("The method or operation is not implemented.");
            }
        }

        public override string Run(string bstrOption)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override int Size
        {
            get
            {
                throw new global::System.NotImplementedException("The method or operation is not implemented.");
            }
        }

        public override string Type
        {
            get
            {
                throw new global::System.NotImplementedException("The method or operation is not implemented.");
            }
        }

        public override object Value
        {
            get
            {
                throw new global::System.NotImplementedException("The method or operation is not implemented.");
            }
            set
            {
                throw new global::System.NotImplementedException("The method or operation is not implemented.");
            }
        }

        public override object get_FileNames(string bstrOption)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Lists only system variables whose parent is File, in the map's enumeration order. A
        /// controller constructor must have built the map first, or the loop meets a null map. If
        /// the map holds only the Controller entry that constructor seeds, the array comes back
        /// empty.
        /// </summary>
        public override object get_VariableNames(string bstrOption)
        {
            List<string> lstrName = new List<string>();
            foreach (SystemVariableInfo info in CaoManagedProvController.systemVariableMap.Keys)
            {
                if (info.ParentObject == ParentObjectType.File)
                    lstrName.Add(info.Name);
            }
            return lstrName.ToArray();
        }

        /// <summary>
        /// Each call returns a new, independent file. Name and option are ignored, so any child
        /// name yields the same kind of object.
        /// </summary>
        protected override CaoManagedProvFileBase CreateFile(string name, string option)
        {
            return new CaoManagedProvFile();
        }

        /// <summary>
        /// Creates variables the same way the controller does, without regard to name or option.
        /// </summary>
        protected override CaoManagedProvVariableBase CreateVariable(string name, string option)
        {
            return new CaoManagedProvVariable();
        }
    }
}
