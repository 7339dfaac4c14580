/*
 * Wraps the desktop Lync client in a lazily created, process-wide singleton. It attaches to the
 * running client, reports whether the user is signed in or in a meeting, and starts conference
 * calls. Attaching is lazy: IsLyncAvaliable attaches when no client is held, and GetLyncStatus and
 * DialConference drop and re-attach the client whenever it is not signed in. AttachLync and
 * DetachLync keep the four client event subscriptions paired, so handlers come off a client object
 * before its reference is dropped. Client state changes are re-raised as OnLyncStatusChanged, and
 * the removal of a meeting conversation is raised as OnLyncConversationRemoved.
 */
using Evritra.Voice.Common;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using System;
using System.Windows;

namespace Evritra.Voice.ActionEngine
{      
    public class LyncController
    {
        /// <summary>
        /// Created on the first read of Instance and then shared for the life of the process.
        /// </summary>
        private static LyncController _sInstance;
        private static string ClassName = typeof(LyncController).Name;
        private static object _sLock = new object();

        /// <summary>
        /// Set by AttachLync and cleared by DetachLync or by a failed attach; null means no client
        /// is attached.
        /// </summary>
        private LyncClient _client;

        public event EventHandler OnLyncStatusChanged;
        public event EventHandler OnLyncDisconnected;
        public event EventHandler<ConversationManagerEventArgs> OnLyncConversationAdded;
        public event EventHandler<ConversationManagerEventArgs> OnLyncConversationRemoved;

        public static LyncController Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from building two
                // instances.
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new LyncController();
                        }
                    }
                }

                return _sInstance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to get the controller; nothing is attached until a
        /// query or dial method runs.
        /// </summary>
        private LyncController()
        {
        }

        /// <summary>
        /// Unsubscribes from the client when the controller is collected; exceptions are caught and
        /// logged because an exception escaping a finalizer would end the process.
        /// </summary>
        ~LyncController()
        {
            try
            {
                DetachLync();
            }
            catch (Exception e)
            {
                Logger.Instance.Error("LyncController.cs", "~LyncController", "Failed for {0}", e.Message);
            }
        }

        /// <summary>
        /// Subscribes the four handlers to the client from GetClient(false) and returns true. It
        /// returns false if no client comes back or anything throws, always leaving _client null in
        /// that case. Callers reach it only with _client null or right after DetachLync, so
        /// handlers are not subscribed twice.
        /// </summary>
        private bool AttachLync()
        {
            try
            {
                Logger.Instance.Info(ClassName, $"AttachLync()", "AttachLync() begin.");

                if (_client == null)
                {
                    _client = LyncClient.GetClient(false);
                }

                // GetClient can return null, which counts as not attached.
                if (_client == null)
                {
                    return false;
                }

                _client.StateChanged += OnClientStateChanged;
                _client.ClientDisconnected += OnClientDisconnected;
                _client.ConversationManager.ConversationAdded += OnConversationAdded;
                _client.ConversationManager.ConversationRemoved += OnConversationRemoved;

                return true;
            }
            catch (ClientNotFoundException e)
            {
                _client = null;
                Logger.Instance.Warn(ClassName, $"AttachLync()", "The lync client is not found and reason is {0}.", e.Message);
            }
            catch (Exception e)
            {
                _client = null;
                Logger.Instance.Error(ClassName, $"AttachLync()", "AttachLync() fialed and exception is {0}.", e.Message);
            }

            return false;
        }

        /// <summary>
        /// Removes the four handlers from the held client and drops the reference. The finally
        /// block clears _client even if unsubscribing throws, so the next attach starts from a
        /// fresh GetClient. It does nothing when already detached.
        /// </summary>
        public void DetachLync()
        {
            try
            {
                if (_client == null)
                {
                    return;
                }

                _client.StateChanged -= OnClientStateChanged;
                _client.ClientDisconnected -= OnClientDisconnected;
                _client.ConversationManager.ConversationAdded -= OnConversationAdded;
                _client.ConversationManager.ConversationRemoved -= OnConversationRemoved;

                _client = null;

            }
            catch (Exception e)
            {
                Logger.Instance.Error("LyncController.cs", "DetachLync", "Failed for {0}", e.Message);
            }
            finally
            {
                _client = null;
            }

            _client = null;
        }

        /// <summary>
        /// Returns NotAvailable when no signed-in self URI can be read or any step throws.
        /// Otherwise, once the self contact resolves, it returns TeleConference if an active
        /// conversation carries user-supplied data, or OtherState if none does. For example, a
        /// signed-in user with one active conversation whose UserSuppliedData is non-empty gets
        /// TeleConference.
        /// </summary>
        public LyncStatus GetLyncStatus()
        {
            LyncStatus status = LyncStatus.NotAvailable;

            try
            {
                // When not signed in, the client reference is dropped and a fresh attach is tried.
                // Handlers on the old object are removed first.
                if (IsLyncAvaliable() == false)
                {
                    DetachLync();
                    if (!AttachLync())
                    {
                        Logger.Instance.Error(ClassName, $"GetLyncStatus()", "Skype.exe is not run.");
                    }
                }

                // GetSelfId checks sign-in again, so if the re-attach did not reach SignedIn this
                // is null and the status stays NotAvailable.
                string lyncID = GetSelfId();

                if (!String.IsNullOrEmpty(lyncID))
                {
                    var myContact = _client.ContactManager.GetContactByUri(lyncID);
                    // A null contact lookup leaves the status at its initial NotAvailable.
                    if (myContact != null)
                    {
                        if(!string.IsNullOrEmpty(GetCurrentLyncMeetingUrl()))
                        {
                            status = LyncStatus.TeleConference;
                        }
                        else
                        {
                            status= LyncStatus.OtherState;
                        }
                    }
                }
                else
                {
                    status = LyncStatus.NotAvailable;
                }
            }
            catch (Exception e)
            {
                status = LyncStatus.NotAvailable;
                Logger.Instance.Error(ClassName, $"GetLyncStatus()", "GetLyncStatus() fialed and exception is {0}.", e.Message);
            }

            return status;
        }

        /// <summary>
        /// Scans conversations in the manager's order and returns the UserSuppliedData text of the
        /// first active one whose value is non-empty. It returns null when the user is not signed
        /// in, when no conversation matches, or when enumeration throws.
        /// </summary>
        public string GetCurrentLyncMeetingUrl()
        {
            string url = null;

            try
            {
                if (IsLyncAvaliable() == false)
                {
                    return null;
                }

                // Only a placeholder; TryGetValue overwrites it.
                object propUserData = new object();

                foreach (Conversation conversation in _client.ConversationManager.Conversations)
                {
                    if (conversation.State == ConversationState.Active)
                    {
                        if (conversation.Properties.TryGetValue(ConversationProperty.UserSuppliedData, out propUserData))
                        {
                            if (!string.IsNullOrEmpty(propUserData.ToString()))
                            {
                                url = propUserData.ToString();
                                break;
                            }
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, $"GetCurrentLyncMeetingUrl()", "GetCurrentLyncMeetingUrl() fialed and exception is {0}.", e.Message);
            }

            return url;
        }

        /// <summary>
        /// Attaches if needed, then returns true only for ClientState.SignedIn; any other state, a
        /// failed attach or an exception gives false. The query and dial methods go through here,
        /// so this is where lazy attaching happens.
        /// </summary>
        public bool IsLyncAvaliable()
        {
            try
            {
                if (_client == null)
                {
                    if (!AttachLync())
                    {
                        return false;
                    }
                }

                Logger.Instance.Info(ClassName, $"IsLyncAvaliable()", "Lync client state is {0}.", _client.State.ToString());

                if (_client.State == ClientState.SignedIn)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, $"IsLyncAvaliable()", "IsLyncAvaliable() fialed and exception is {0}.", e.Message);
            }

            return false;

        }

        /// <summary>
        /// Returns the signed-in user's contact URI, or null when the user is not signed in;
        /// GetLyncStatus treats null as the not-available case.
        /// </summary>
        private string GetSelfId()
        {
            if (IsLyncAvaliable() == true)
            {
                return _client.Self.Contact.Uri;
            }

            return null;
        }

        /// <summary>
        /// Starts a conversation for the given URL through the client's automation object and
        /// returns true once BeginStartConversation has been issued. The call is asynchronous with
        /// no callback, so true does not mean the conference connected; only an exception while
        /// issuing it gives false.
        /// </summary>
        public bool DialConference(string url)
        {
            try
            {
                if (IsLyncAvaliable() == false)
                {
                    DetachLync();
                    AttachLync();
                }

                LyncClient.GetAutomation().BeginStartConversation(url, 0, null, null);

                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, $"DialConference()", "DialConference() fialed and exception is {0}.", e.Message);
            }

            return false;
        }

        /// <summary>
        /// Re-raises every client state change as a parameterless event, so subscribers must call
        /// GetLyncStatus to learn the new state. Subscriber exceptions are logged here instead of
        /// propagating into the client's event dispatch.
        /// </summary>
        private void OnClientStateChanged(object sender, ClientStateChangedEventArgs e)
        {
            try
            {
                if (OnLyncStatusChanged != null)
                {
                    OnLyncStatusChanged(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("LyncController.cs", "OnClientStateChanged", "Failed for {0}", ex.Message);
            }
        }

        private void OnClientDisconnected(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Raises OnLyncConversationRemoved only when no active conversation in the manager still
        /// has a meeting URL and the removed conversation carried non-empty UserSuppliedData. The
        /// meeting-URL check runs first, so an ongoing meeting suppresses the event.
        /// </summary>
        private void OnConversationRemoved(object sender, ConversationManagerEventArgs e)
        {
            try
            {
                object propUserData = new object();

                Microsoft.Lync.Model.Conversation.Conversation conversation = e.Conversation;

                if ((string.IsNullOrEmpty(GetCurrentLyncMeetingUrl()))
                                    && (conversation.Properties.TryGetValue(ConversationProperty.UserSuppliedData, out propUserData)))
                {
                    if (!string.IsNullOrEmpty(propUserData.ToString()))
                    {
                        OnLyncConversationRemoved?.Invoke(this, e);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, $"OnConversationRemoved", "OnConversationRemoved fialed and exception is {0}.", ex.Message);
            }
        }

        private void OnConversationAdded(object sender, ConversationManagerEventArgs e)
        {
        }
    }
}
