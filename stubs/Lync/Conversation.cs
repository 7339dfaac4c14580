// Stand-in for the Lync 2013 SDK conversations (Microsoft.Lync.Model.Conversation): only the
// members the code calls; with no Lync client there is never a conversation.
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Conversation
{
    public enum ConversationState
    {
        Inactive,
        Active,
        Parked,
        Terminated
    }

    public enum ConversationProperty
    {
        UserSuppliedData
    }

    public class Conversation
    {
        public ConversationState State { get; set; }
        public IDictionary<ConversationProperty, object> Properties { get; } = new Dictionary<ConversationProperty, object>();
    }

    public class ConversationManagerEventArgs : EventArgs
    {
        public Conversation Conversation { get; set; }
    }

    public class ConversationManager
    {
        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;
        public event EventHandler<ConversationManagerEventArgs> ConversationRemoved;

        public IList<Conversation> Conversations { get; } = new List<Conversation>();
    }
}
