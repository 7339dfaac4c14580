// Stand-in for the Lync 2013 SDK client (Microsoft.Lync.Model): only the members the code calls.
// No Lync client runs here, so GetClient and GetAutomation throw ClientNotFoundException, as the
// SDK does when Lync is not running.
using System;
using Microsoft.Lync.Model.Conversation;

namespace Microsoft.Lync.Model
{
    public class ClientNotFoundException : Exception
    {
        public ClientNotFoundException(string message) : base(message)
        {
        }
    }

    public enum ClientState
    {
        Invalid,
        Uninitialized,
        SignedOut,
        SigningIn,
        SignedIn,
        SigningOut
    }

    public class ClientStateChangedEventArgs : EventArgs
    {
    }

    public class Contact
    {
        public string Uri { get; set; }
    }

    public class Self
    {
        public Contact Contact { get; set; }
    }

    public class ContactManager
    {
        public Contact GetContactByUri(string contactUri)
        {
            return null;
        }
    }

    public class Automation
    {
        public IAsyncResult BeginStartConversation(string conferenceUrl, int parentHwnd, AsyncCallback callback, object state)
        {
            throw new ClientNotFoundException("The Lync client is not running.");
        }
    }

    public class LyncClient
    {
        /// <summary>
        /// Neither event is ever raised in this stub, unlike the Lync SDK, which raises
        /// StateChanged when the client's sign-in state changes.
        /// </summary>
        public event EventHandler<ClientStateChangedEventArgs> StateChanged;
        public event EventHandler ClientDisconnected;

        public ClientState State { get; private set; } = ClientState.SignedOut;
        public Self Self { get; } = new Self();
        public ContactManager ContactManager { get; } = new ContactManager();
        public ConversationManager ConversationManager { get; } = new ConversationManager();

        public static LyncClient GetClient(bool sideBySide)
        {
            throw new ClientNotFoundException("The Lync client is not running.");
        }

        public static Automation GetAutomation()
        {
            throw new ClientNotFoundException("The Lync client is not running.");
        }
    }
}
