// Stand-in for the CAO provider type library (CAOPROVLib): the controller's event interface, which a
// CAO client implements and advises on a controller.
using ORiN2.ManagedCaoProvBase;

namespace CAOPROVLib
{
    public interface _ICaoProvControllerEvents
    {
        void OnMessage(CaoManagedProvMessageBase pICaoProvMess);
    }
}
