/*
 * Provides the task object the controller creates from CreateTask. Initialization and disposal do
 * nothing, and variable names come from the controller's static systemVariableMap filtered to Task
 * entries. New variables come from CreateVariable; the remaining overrides, such as Start, Stop
 * and Delete, throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using ORiN2.ManagedCaoProvBase;

namespace CaoProvSAPIoTPlatform
{
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public class CaoManagedProvTask : CaoManagedProvTaskBase
    {
        public CaoManagedProvTask()
        {
        }

        /// <summary>
        /// Name, option and parent are dropped, so the task keeps no record of which task it stands
        /// for.
        /// </summary>
        protected override void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
        {
        }

        /// <summary>
        /// No fields are declared, so neither dispose hook has work to do.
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

        public override void Delete(string bstrOption)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        protected override object FinalExecute(string bstrCommand, object vntParam)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override string FileName
        {
            get
            {
                throw new global::System.NotImplementedException("The method or operation is not implemented.");
            }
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

        public override void Start(int lMode, string bstrOption)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override void Stop(int lMode, string bstrOption)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Depends on a controller having built the static map. If the map holds only the
        /// Controller entry that constructor seeds, no name has parent Task and an empty array is
        /// returned.
        /// </summary>
        public override object get_VariableNames(string bstrOption)
        {
            List<string> lstrName = new List<string>();
            foreach (SystemVariableInfo info in CaoManagedProvController.systemVariableMap.Keys)
            {
                if (info.ParentObject == ParentObjectType.Task)
                    lstrName.Add(info.Name);
            }
            return lstrName.ToArray();
        }

        /// <summary>
        /// Hands back a fresh variable for any name or option.
        /// </summary>
        protected override CaoManagedProvVariableBase CreateVariable(string name, string option)
        {
            return new CaoManagedProvVariable();
        }
    }
}
