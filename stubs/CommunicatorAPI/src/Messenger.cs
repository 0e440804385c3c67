// Stands in for the Office Communicator COM API (CommunicatorAPI, not served). Communicator is not
// installed here, so creating the Messenger throws the COMException COM gives for a class that is
// not registered (REGDB_E_CLASSNOTREG). The interfaces carry only what callers use.
using System;
using System.Runtime.InteropServices;

namespace CommunicatorAPI
{
    public interface IMessenger3
    {
    }

    public interface IMessengerConversationWnd
    {
    }

    public class Messenger
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public Messenger()
        {
            throw new COMException("Office Communicator is not installed on this machine.", REGDB_E_CLASSNOTREG);
        }

        public event Action<object> OnIMWindowCreated;
    }
}
