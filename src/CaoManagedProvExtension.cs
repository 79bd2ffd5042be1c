/*
 * Provides the extension object the controller creates from CreateExtension. Its initialize and
 * dispose hooks do nothing, and variable names come from the controller's static systemVariableMap
 * filtered to Extension entries. The remaining overrides throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using ORiN2.ManagedCaoProvBase;

namespace CaoProvSAPIoTPlatform
{
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public class CaoManagedProvExtension : CaoManagedProvExtensionBase
    {
        public CaoManagedProvExtension()
        {
        }

        /// <summary>
        /// Name, option and parent are not stored.
        /// </summary>
        protected override void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
        {
        }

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

        /// <summary>
        /// Reads the static map directly, so a controller must have been constructed first; before
        /// that the map is null and the loop throws. If the map holds only the entry the controller
        /// seeds, which sits under Controller, the result is an empty array.
        /// </summary>
        public override object get_VariableNames(string bstrOption)
        {
            List<string> lstrName = new List<string>();
            foreach (SystemVariableInfo info in CaoManagedProvController.systemVariableMap.Keys)
            {
                if (info.ParentObject == ParentObjectType.Extension)
                    lstrName.Add(info.Name);
            }
            return lstrName.ToArray();
        }

        /// <summary>
        /// Returns a new variable whatever name or option is given.
        /// </summary>
        protected override CaoManagedProvVariableBase CreateVariable(string name, string option)
        {
            return new CaoManagedProvVariable();
        }
    }
}
