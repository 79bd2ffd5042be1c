/*
 * Entry point: initializes ExeCOMServer with the controller type as its root object, then runs it.
 */
using CAO;
using ORiN2.ManagedCaoProvBase;

namespace CaoProvSAPIoTPlatform
{
    class Program
    {
        static void Main(string[] args)
        {
            ExeCOMServer.Initialize(typeof(CaoManagedProvController));
            ExeCOMServer.Instance.Run();
        }
    }
}
