/*
 * Provides the robot object the controller creates from CreateRobot. Apart from the empty dispose
 * hooks, get_VariableNames and CreateVariable, each override throws NotImplementedException. That
 * includes FinalInitialize, which the file, task, command and extension classes leave empty.
 * Variable names come from the controller's static systemVariableMap filtered to Robot entries.
 */
using System;
using System.Collections.Generic;

using ORiN2.ManagedCaoProvBase;

namespace CaoProvSAPIoTPlatform
{
    /// <summary>
    /// Kept out of COM as a type of its own; only the controller and message classes carry GUIDs.
    /// </summary>
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public class CaoManagedProvRobot : CaoManagedProvRobotBase
    {
        /// <summary>
        /// Takes no arguments and sets nothing; the class declares no fields.
        /// </summary>
        public CaoManagedProvRobot()
        {
        }

        protected override void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// With no fields, the two dispose hooks have nothing to release.
        /// </summary>
        protected override void DisposeManagedObjects()
        {
        }

        protected override void DisposeUnmanagedObjects()
        {
        }

        public override void Accelerate(int lAxis, float fAccel, float fDecel)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override int Attribute
        {
            get { throw new global::System.NotImplementedException("The method or operation is not implemented."); }
        }

        public override void Change(string bstrName)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override void Chuck(string bstrOption)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override void Drive(int lNo, float fMov, string bstrOpt)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        protected override object FinalExecute(string bstrCommand, object vntParam)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override void GoHome()
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override void Halt(string bstrOption)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override string Help
        {
            get { throw new global::System.NotImplementedException("The method or operation is not implemented."); }
        }

        public override void Hold(string bstrOption)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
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

        public override void Move(int lComp, object vntPose, string bstrOpt)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override void Rotate(object vntRotSuf, float fDeg, object vntPivot, string bstrOpt)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override void Speed(int lAxis, float fSpeed)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override void Unchuck(string bstrOption)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        public override void Unhold(string bstrOption)
        {
            throw new global::System.NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Filters the shared map to Robot entries in enumeration order; the map is null until a
        /// controller has been constructed. If the map holds only the Controller entry that
        /// constructor seeds, the result is an empty string array.
        /// </summary>
        public override object get_VariableNames(string bstrOption)
        {
            List<string> lstrName = new List<string>();
            foreach (SystemVariableInfo info in CaoManagedProvController.systemVariableMap.Keys)
            {
                if (info.ParentObject == ParentObjectType.Robot)
                    lstrName.Add(info.Name);
            }
            return lstrName.ToArray();
        }

        /// <summary>
        /// Returns a new variable object for any name or option, as the controller and the other
        /// child classes do.
        /// </summary>
        protected override CaoManagedProvVariableBase CreateVariable(string name, string option)
        {
            return new CaoManagedProvVariable();
        }
    }
}
