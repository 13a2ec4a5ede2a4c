/*
 * Bridges .NET event subscription to a COM event source: each add_ method creates a sink helper,
 * advises it on the service's connection point and records it with its delegate and cookie, while
 * each remove_ method finds the matching helper, unadvises it and drops it from the list. Init
 * looks up the connection point lazily on the first add. Once the last helper is removed, the
 * connection point is released and both it and the helper list are set to null, so the next add
 * looks it up again. Every add and remove locks on this instance, so the list and connection point
 * only change under that lock. Each handler gets its own COM connection, so adding the same
 * delegate twice creates two helpers with two cookies.
 */
namespace EsmService {
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    
    
    internal sealed partial class IEsmSrvEvents_EventProvider : IEsmSrvEvents_Event, IDisposable {
        
        /// <summary>
        /// Set once at construction and kept for the provider's lifetime, so Init can ask for the
        /// connection point again after an earlier one was released.
        /// </summary>
        private UCOMIConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// Holds one sink helper per added handler, in add order; it is null before the first add
        /// and again after the last remove releases the connection.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Null means there is no live connection; the add methods test it to decide whether Init
        /// must run first.
        /// </summary>
        private UCOMIConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Looks up the connection point for the event interface, by the GUID of IEsmSrvEvents, and
        /// starts an empty helper list. It overwrites both fields, so it must only run while the
        /// connection point is null, which is how the add methods call it.
        /// </summary>
        private void Init() {
            System.Guid g = typeof(IEsmSrvEvents).GUID;
            // If this call throws, the exception leaves the calling add method with its lock
            // released, and m_ConnectionPoint stays null so a later add retries Init.
            m_ConnectionPointContainer.FindConnectionPoint(ref g, out m_ConnectionPoint);
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// Connects lazily, then gives h its own sink helper: Advise registers the helper with the
        /// COM service and returns the cookie that remove_OnSendStart later passes to Unadvise.
        /// </summary>
        public void add_OnSendStart(IEsmSrvEvents_OnSendStartEventHandler h) {
            // Locking on this instance serializes every add and remove, so Init cannot run twice
            // and the list cannot change while a remove walks it.
            System.Threading.Monitor.Enter(this);
            try {
                if ((m_ConnectionPoint == null)) {
                    this.Init();
                }
                IEsmSrvEvents_SinkHelper helper = new IEsmSrvEvents_SinkHelper();
                int cookie = 0;
                // Advise runs before the helper is added to the list, so if it throws nothing has
                // been recorded and there is nothing to undo.
                m_ConnectionPoint.Advise(helper, out cookie);
                // The cookie is stored on the helper because it is the only handle Unadvise
                // accepts to break this one connection.
                helper.m_dwCookie = cookie;
                helper.m_OnSendStartDelegate = h;
                m_aEventSinkHelpers.Add(helper);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Walks the helpers in add order and disconnects only the first one whose send-start
        /// delegate equals h; if none matches, nothing changes.
        /// </summary>
        public void remove_OnSendStart(IEsmSrvEvents_OnSendStartEventHandler h) {
            System.Threading.Monitor.Enter(this);
            try {
                // count is read before RemoveAt, so inside the match it still includes the helper
                // being removed.
                int count = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int index = 0; (index < count); index = (index + 1)) {
                    IEsmSrvEvents_SinkHelper helper = ((IEsmSrvEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                    // Helpers added for other events leave this field null and are skipped. Equals
                    // compares delegates by target and method, so a new delegate built from the
                    // same method and object also matches.
                    if (((helper.m_OnSendStartDelegate != null) 
                                && Equals(helper.m_OnSendStartDelegate, h))) {
                        // Breaking right after the removal keeps the index loop valid, because the
                        // list has just shrunk by one.
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        // Worked case: with one helper left, count is 1, so after its Unadvise the
                        // connection point itself is released; with count 2 the other helper still
                        // needs the connection, so it is kept.
                        if ((count <= 1)) {
                            // ReleaseComObject drops the runtime wrapper's reference to the COM
                            // connection point; nulling the fields then puts the provider back in
                            // its never-connected state.
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Follows the same lazy-connect and advise sequence as add_OnSendStart, storing h in the
        /// sync-setup slot of a fresh helper; a failed Init or Advise leaves the list as it was.
        /// </summary>
        public void add_OnSyncSetup(IEsmSrvEvents_OnSyncSetupEventHandler h) {
            System.Threading.Monitor.Enter(this);
            try {
                if ((m_ConnectionPoint == null)) {
                    this.Init();
                }
                IEsmSrvEvents_SinkHelper helper = new IEsmSrvEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnSyncSetupDelegate = h;
                m_aEventSinkHelpers.Add(helper);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Counterpart of add_OnSyncSetup: it matches only on the sync-setup slot, so a helper
        /// holding a different event's delegate is never removed here.
        /// </summary>
        public void remove_OnSyncSetup(IEsmSrvEvents_OnSyncSetupEventHandler h) {
            System.Threading.Monitor.Enter(this);
            try {
                int count = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int index = 0; (index < count); index = (index + 1)) {
                    IEsmSrvEvents_SinkHelper helper = ((IEsmSrvEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                    if (((helper.m_OnSyncSetupDelegate != null) 
                                && Equals(helper.m_OnSyncSetupDelegate, h))) {
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        // The last-helper test counts helpers of every event type, so the
                        // connection survives while any other event still has a subscriber.
                        if ((count <= 1)) {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Adds h for the completion event. Calling it twice with h creates two helpers with two
        /// cookies, and each later remove_OnComplete takes away only one of them.
        /// </summary>
        public void add_OnComplete(IEsmSrvEvents_OnCompleteEventHandler h) {
            System.Threading.Monitor.Enter(this);
            try {
                if ((m_ConnectionPoint == null)) {
                    this.Init();
                }
                IEsmSrvEvents_SinkHelper helper = new IEsmSrvEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnCompleteDelegate = h;
                m_aEventSinkHelpers.Add(helper);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one subscription of h to the completion event. Example: after two adds of h and
        /// no other handlers, the list holds two helpers; the first remove unadvises the earlier
        /// one, and the second, seeing count 1, also releases the connection point.
        /// </summary>
        public void remove_OnComplete(IEsmSrvEvents_OnCompleteEventHandler h) {
            System.Threading.Monitor.Enter(this);
            try {
                int count = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int index = 0; (index < count); index = (index + 1)) {
                    IEsmSrvEvents_SinkHelper helper = ((IEsmSrvEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                    if (((helper.m_OnCompleteDelegate != null) 
                                && Equals(helper.m_OnCompleteDelegate, h))) {
                        m_aEventSinkHelpers.RemoveAt(index);
                        // Unadvise with the stored cookie tells the service to stop calling this
                        // helper.
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if ((count <= 1)) {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Registers h for filename acknowledgements; the helper gets the cookie and the
        /// filename-ack delegate, the two things remove_OnFilenameAck needs to find and disconnect
        /// it.
        /// </summary>
        public void add_OnFilenameAck(IEsmSrvEvents_OnFilenameAckEventHandler h) {
            System.Threading.Monitor.Enter(this);
            try {
                if ((m_ConnectionPoint == null)) {
                    this.Init();
                }
                IEsmSrvEvents_SinkHelper helper = new IEsmSrvEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnFilenameAckDelegate = h;
                m_aEventSinkHelpers.Add(helper);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Finds the helper by its filename-ack delegate, disconnects it with its cookie, and tears
        /// down the shared connection when it was the only helper.
        /// </summary>
        public void remove_OnFilenameAck(IEsmSrvEvents_OnFilenameAckEventHandler h) {
            System.Threading.Monitor.Enter(this);
            try {
                int count = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int index = 0; (index < count); index = (index + 1)) {
                    IEsmSrvEvents_SinkHelper helper = ((IEsmSrvEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                    if (((helper.m_OnFilenameAckDelegate != null) 
                                && Equals(helper.m_OnFilenameAckDelegate, h))) {
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if ((count <= 1)) {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Registers h for progress notifications, reusing the connection point already found by an
        /// earlier add of any event.
        /// </summary>
        public void add_OnProgress(IEsmSrvEvents_OnProgressEventHandler h) {
            System.Threading.Monitor.Enter(this);
            try {
                if ((m_ConnectionPoint == null)) {
                    this.Init();
                }
                IEsmSrvEvents_SinkHelper helper = new IEsmSrvEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnProgressDelegate = h;
                m_aEventSinkHelpers.Add(helper);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes h from the progress event; progress and send-progress handlers sit in separate
        /// helper slots, so removing one never touches the other.
        /// </summary>
        public void remove_OnProgress(IEsmSrvEvents_OnProgressEventHandler h) {
            System.Threading.Monitor.Enter(this);
            try {
                int count = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int index = 0; (index < count); index = (index + 1)) {
                    IEsmSrvEvents_SinkHelper helper = ((IEsmSrvEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                    if (((helper.m_OnProgressDelegate != null) 
                                && Equals(helper.m_OnProgressDelegate, h))) {
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if ((count <= 1)) {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Registers h for the send-stop event; the lock is released in finally, so an exception
        /// from Init or Advise does not leave the provider locked.
        /// </summary>
        public void add_OnSendStop(IEsmSrvEvents_OnSendStopEventHandler h) {
            System.Threading.Monitor.Enter(this);
            try {
                if ((m_ConnectionPoint == null)) {
                    this.Init();
                }
                IEsmSrvEvents_SinkHelper helper = new IEsmSrvEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnSendStopDelegate = h;
                m_aEventSinkHelpers.Add(helper);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first send-stop helper equal to h, under the same lock that the add methods
        /// use.
        /// </summary>
        public void remove_OnSendStop(IEsmSrvEvents_OnSendStopEventHandler h) {
            System.Threading.Monitor.Enter(this);
            try {
                int count = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int index = 0; (index < count); index = (index + 1)) {
                    IEsmSrvEvents_SinkHelper helper = ((IEsmSrvEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                    if (((helper.m_OnSendStopDelegate != null) 
                                && Equals(helper.m_OnSendStopDelegate, h))) {
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if ((count <= 1)) {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Registers h for send progress through its own helper and cookie.
        /// </summary>
        public void add_OnSendProgress(IEsmSrvEvents_OnSendProgressEventHandler h) {
            System.Threading.Monitor.Enter(this);
            try {
                if ((m_ConnectionPoint == null)) {
                    this.Init();
                }
                IEsmSrvEvents_SinkHelper helper = new IEsmSrvEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnSendProgressDelegate = h;
                m_aEventSinkHelpers.Add(helper);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes h from send progress, releasing the connection only if this was the provider's
        /// last handler of any kind.
        /// </summary>
        public void remove_OnSendProgress(IEsmSrvEvents_OnSendProgressEventHandler h) {
            System.Threading.Monitor.Enter(this);
            try {
                int count = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int index = 0; (index < count); index = (index + 1)) {
                    IEsmSrvEvents_SinkHelper helper = ((IEsmSrvEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                    if (((helper.m_OnSendProgressDelegate != null) 
                                && Equals(helper.m_OnSendProgressDelegate, h))) {
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if ((count <= 1)) {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Registers h for status changes; after a full release by an earlier remove, this add runs
        /// Init again and starts a new helper list.
        /// </summary>
        public void add_OnStatusChange(IEsmSrvEvents_OnStatusChangeEventHandler h) {
            System.Threading.Monitor.Enter(this);
            try {
                if ((m_ConnectionPoint == null)) {
                    this.Init();
                }
                IEsmSrvEvents_SinkHelper helper = new IEsmSrvEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnStatusChangeDelegate = h;
                m_aEventSinkHelpers.Add(helper);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes h from status changes; if this empties the list and the connection is released,
        /// a later add of any event reconnects through Init.
        /// </summary>
        public void remove_OnStatusChange(IEsmSrvEvents_OnStatusChangeEventHandler h) {
            System.Threading.Monitor.Enter(this);
            try {
                int count = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int index = 0; (index < count); index = (index + 1)) {
                    IEsmSrvEvents_SinkHelper helper = ((IEsmSrvEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                    if (((helper.m_OnStatusChangeDelegate != null) 
                                && Equals(helper.m_OnStatusChangeDelegate, h))) {
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if ((count <= 1)) {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Casts container to the connection point container interface here, so an object that does
        /// not implement it fails at construction with InvalidCastException rather than at the
        /// first add; no connection is made until an add method runs.
        /// </summary>
        public IEsmSrvEvents_EventProvider(object container) {
            m_ConnectionPointContainer = ((UCOMIConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Runs the instance's finalizer through reflection, which dispatches to the most derived
        /// Finalize override, then tells the garbage collector not to run it again.
        /// </summary>
        public void Dispose() {
            typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
            GC.SuppressFinalize(this);
        }
    }
}
