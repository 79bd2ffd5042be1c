// Stand-in for the CAO host library's out-of-process COM server helper (ORiN2.ManagedCaoProvBase):
// there is no COM here, so the server serves its class to the CAO engine stand-in in the same process.
using System;
using System.Threading;

namespace ORiN2.ManagedCaoProvBase
{
    public sealed class ExeCOMServer
    {
        /// <summary>
        /// Guards every server's state; the CAO engine stand-in waits on it for a server to run.
        /// </summary>
        internal static readonly object Sync = new object();

        private int _made;
        private int _live;

        private ExeCOMServer(Type classType)
        {
            ClassType = classType;
        }

        public static ExeCOMServer Instance { get; private set; }

        internal Type ClassType { get; }

        /// <summary>
        /// True from the start of Run until it returns: the time the class can be asked for.
        /// </summary>
        public bool IsRunning { get; private set; }

        public static void Initialize(Type classType)
        {
            lock (Sync)
            {
                Instance = new ExeCOMServer(classType);
            }
        }

        /// <summary>
        /// Serves the class, and returns once the last object it made is released.
        /// </summary>
        public void Run()
        {
            lock (Sync)
            {
                IsRunning = true;
                Monitor.PulseAll(Sync);
                while (_made == 0 || _live > 0)
                {
                    Monitor.Wait(Sync);
                }
                IsRunning = false;
            }
        }

        /// <summary>
        /// Makes an object of the served class; the caller holds Sync. Disposing it releases it.
        /// </summary>
        internal CaoManagedProvBase CreateInstance()
        {
            CaoManagedProvBase instance = (CaoManagedProvBase)Activator.CreateInstance(ClassType);
            _made++;
            _live++;
            instance.Released = () =>
            {
                lock (Sync)
                {
                    _live--;
                    Monitor.PulseAll(Sync);
                }
            };
            return instance;
        }
    }
}
