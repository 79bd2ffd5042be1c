/*
 * Backs each command object the controller hands out from CreateCommand, whatever name or option
 * was asked for. Initialization and both dispose hooks do nothing, so the object holds no state
 * and owns no resources. Every property and operation it overrides, from Attribute through
 * Timeout, throws NotImplementedException when reached.
 */
using System;
using ORiN2.ManagedCaoProvBase;

namespace CaoProvSAPIoTPlatform
{
    /// <summary>
    /// Kept out of COM as a type of its own, unlike the controller and message classes, which carry
    /// their own GUIDs.
    /// </summary>
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public class CaoManagedProvCommand : CaoManagedProvCommandBase
    {
        /// <summary>
        /// The name, option and parent passed in are dropped, so two commands created with
        /// different names behave the same.
        /// </summary>
        protected override void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
        {
        }

        /// <summary>
        /// There is nothing to release here because the class declares no fields; the same holds
        /// for the unmanaged hook below.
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

        public override void Cancel()
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override object Execute(int lOption)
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

        public override object Parameters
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

        public override int State
        {
            get
            {
                throw new global::System.NotImplementedException("The method or operation is not implemented.");
            }
        }

        public override int Timeout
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
    }
}
