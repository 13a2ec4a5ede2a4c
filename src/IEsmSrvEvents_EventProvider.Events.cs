/*
 * The other half of IEsmSrvEvents_EventProvider: the events of IEsmSrvEvents_Event, each handing
 * its handler to the matching add_ or remove_ method, and the finalizer that Dispose runs, which
 * breaks every connection still open.
 */
namespace EsmService {
    
    
    internal sealed partial class IEsmSrvEvents_EventProvider {

        event IEsmSrvEvents_OnSendStartEventHandler IEsmSrvEvents_Event.OnSendStart {
            add { add_OnSendStart(value); }
            remove { remove_OnSendStart(value); }
        }

        event IEsmSrvEvents_OnSyncSetupEventHandler IEsmSrvEvents_Event.OnSyncSetup {
            add { add_OnSyncSetup(value); }
            remove { remove_OnSyncSetup(value); }
        }

        event IEsmSrvEvents_OnCompleteEventHandler IEsmSrvEvents_Event.OnComplete {
            add { add_OnComplete(value); }
            remove { remove_OnComplete(value); }
        }

        event IEsmSrvEvents_OnFilenameAckEventHandler IEsmSrvEvents_Event.OnFilenameAck {
            add { add_OnFilenameAck(value); }
            remove { remove_OnFilenameAck(value); }
        }

        event IEsmSrvEvents_OnProgressEventHandler IEsmSrvEvents_Event.OnProgress {
            add { add_OnProgress(value); }
            remove { remove_OnProgress(value); }
        }

        event IEsmSrvEvents_OnSendStopEventHandler IEsmSrvEvents_Event.OnSendStop {
            add { add_OnSendStop(value); }
            remove { remove_OnSendStop(value); }
        }

        event IEsmSrvEvents_OnSendProgressEventHandler IEsmSrvEvents_Event.OnSendProgress {
            add { add_OnSendProgress(value); }
            remove { remove_OnSendProgress(value); }
        }

        event IEsmSrvEvents_OnStatusChangeEventHandler IEsmSrvEvents_Event.OnStatusChange {
            add { add_OnStatusChange(value); }
            remove { remove_OnStatusChange(value); }
        }

        /// <summary>
        /// Unadvises every helper still in the list and releases the connection point, under the
        /// same lock as add and remove, leaving the provider as the last remove does.
        /// </summary>
        ~IEsmSrvEvents_EventProvider() {
            System.Threading.Monitor.Enter(this);
            try {
                if ((m_ConnectionPoint != null)) {
                    foreach (IEsmSrvEvents_SinkHelper helper in m_aEventSinkHelpers) {
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
    }
}
