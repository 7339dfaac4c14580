using System;

namespace Evritra.Voice.ActionEngine
{
    /// <summary>
    /// Where the system property notifiers report a change: the property's name ("brightness",
    /// "bluetooth", "volume", "speaker", "microphone") and its new value.
    /// </summary>
    public static class SystemPropertyChangedRiser
    {
        public static Action<string, int> SystemPropertyChangedEvent;
    }

    /// <summary>
    /// Watches one system property and reports its changes through SystemPropertyChangedRiser
    /// while registered.
    /// </summary>
    public abstract class SystemPropertyChangedNotifier
    {
        public abstract string PropertyName { get; }

        public bool IsRegistered { get; protected set; }

        public virtual bool Register()
        {
            return false;
        }

        public virtual void Unregister()
        {
        }
    }
}
