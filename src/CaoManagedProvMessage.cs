/*
 * Carries one message raised to CAO clients, such as the one ReceiveDeviceClient builds for each
 * received item. The shorter constructors chain to the six-argument one, filling in the current
 * local time and empty strings for whatever they omit. The getters return the stored fields
 * unchanged. The object is read-only after construction: Clear does nothing and Reply throws
 * NotImplementedException.
 */
using System;
using System.Runtime.InteropServices;

using ORiN2.ManagedCaoProvBase;
using ORiN2.CAO.Provider.Utility;

namespace CaoProvSAPIoTPlatform
{
    [Serializable]
    [ComVisible(true)]
    [Guid("64f58765-748e-40cb-97ec-4ca0574d68f4")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CaoManagedProvMessage : CaoManagedProvMessageBase
    {
        private int _number;
        private object _value;
        private DateTime _datetime;
        private string _description;
        private string _source;
        private string _destination;

        /// <summary>
        /// Takes its timestamp from DateTime.Now at construction, not when the message is read.
        /// </summary>
        public CaoManagedProvMessage(int number, object value)
            : this(number, value, System.DateTime.Now, string.Empty, string.Empty, string.Empty)
        {
        }

        public CaoManagedProvMessage(int number, object value, DateTime datetime)
            : this(number, value, datetime, string.Empty, string.Empty, string.Empty)
        {
        }

        public CaoManagedProvMessage(int number, object value, DateTime datetime, string description)
            : this(number, value, datetime, description, string.Empty, string.Empty)
        {
        }

        public CaoManagedProvMessage(int number, object value, DateTime datetime, string description, string source)
            : this(number, value, datetime, description, source, string.Empty)
        {
        }

        /// <summary>
        /// Stores each argument as given; a null description, source or destination is kept as
        /// null, not turned into an empty string.
        /// </summary>
        public CaoManagedProvMessage(int number, object value, DateTime datetime, string description,
                                     string source, string destination)
        {
            _number = number;
            _value = value;
            _datetime = datetime;
            _description = description;
            _source = source;
            _destination = destination;
        }

        #region CaoManagedProvMessageBaseのメンバ

        protected override void DisposeManagedObjects()
        {
        }

        protected override void DisposeUnmanagedObjects()
        {
        }

        /// <summary>
        /// Leaves all fields as they are, so values read after Clear are unchanged.
        /// </summary>
        public override void Clear()
        {
        }

        public override void Reply(object vntData)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns the stored DateTime boxed as object, matching the base property type.
        /// </summary>
        public override object DateTime
        {
            get 
            {
                return _datetime;
            }
        }

        public override string Description
        {
            get 
            {
                return _description;
            }
        }

        public override string Destination
        {
            get 
            {
                return _destination;
            }
        }

        public override int Number
        {
            get 
            {
                return _number;
            }
        }

        public override string Source
        {
            get 
            {
                return _source;
            }
        }

        /// <summary>
        /// For messages from ReceiveDeviceClient, this is the received text as a string.
        /// </summary>
        public override object Value
        {
            get 
            {
                return _value;
            }
        }

        #endregion

    }
}
