/*
 * Gives derived classes one service proxy shared by the whole process and a way to run calls on it
 * with retry. Proxy creates that proxy lazily under a lock, using the derived class's _Context.
 * ExecuteMethod drops the proxy after a CommunicationException so the next read of Proxy builds a
 * new one. The retry helps only when the delegate reads Proxy inside itself on each attempt.
 */
using System;
using System.Web;
using System.ServiceModel;
using MelteTro.API.Exceptions;

namespace MelteTro.API {
    // This class holds a shared IntranetProxy and serves it up via the Proxy getter,
    // which allows us to refresh the service client if the connection has been lost

    public class IntranetBase {
        /// <summary>
        /// Counts total attempts including the first, so failures on attempts 1 and 2 retry and a
        /// failure on attempt 3 is rethrown.
        /// </summary>
        private const int MAX_ATTEMPT = 3;
        /// <summary>
        /// Static, so every instance and thread uses the same proxy.
        /// </summary>
        private static IntranetProxy _proxy;
        internal IntranetProxy Proxy {
            get {
                // Returns at once without locking once a proxy exists.
                if (_proxy != null) { return _proxy; }
                
                lock (_proxyLock) {
                    // The else branch runs only when another thread created the proxy while this
                    // one waited for the lock, and that proxy is pinged before it is returned.
                    if (_proxy == null)
                    {
                        SetProxy();
                    } else {

                        try {
                            // This is a "ping" in order to ensure that the proxy is actually alive
                            _proxy.TestStillAlive("test");
                        } catch(Exception e) {
                            // if it isn't retry to create
                            Logger.LogToAPILogFile("Retrying to create the proxy object after checking that iD is alive " + e.ToString(), false, 0);
                            // A failed ping replaces the proxy with a newly created one.
                            SetProxy();
                        }
                    }
                }

                // Covers a null result from GetIntranetProxy.
                if(_proxy ==null)
                    throw new IntranetConnectionLostException(); 
               
                return _proxy;
            }
        }

        private void SetProxy() {
            // Needs _Context set by the derived class; the proxy is built for this request's
            // application path and the app domain base directory.
            _proxy = APIInternalService.WCFClient.Proxy.GetIntranetProxy(_Context.Request.ApplicationPath, AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// The next read of Proxy creates a new proxy.
        /// </summary>
        internal void ResetProxy() {
            _proxy = null;
        }
        /// <summary>
        /// Used only when a proxy has to be created.
        /// </summary>
        protected HttpContext _Context;

        internal object ExecuteMethod(Func<object> method)
        {
            // Execute several times in case the connection to the service was lost
            int attemptCount = 1;
            while (true)
            {
                try
                {
                    return method();
                }
                catch (Exception e)
                {
                    // Only CommunicationException triggers a retry; any other exception is
                    // rethrown at once and the proxy is kept.
                    if (e is CommunicationException)
                    {
                        Logger.LogToAPILogFile("COMMUNICATION EXCEPTION : " + e.Message, true, 0);
                        Logger.LogToAPILogFile("Resetting proxy to retry.", false, 0);

                        // we had to refresh the service client connection, create a new one
                        ResetProxy();
                        // if we tried too many times, throw it
                        if (attemptCount >= MAX_ATTEMPT) { throw; }
                        // With MAX_ATTEMPT 3, attempt 1 fails and retries at once, attempt 2 fails
                        // and waits one second, and a failure on attempt 3 is rethrown. That makes
                        // at most three calls and one pause.
                        if (attemptCount > 1) { System.Threading.Thread.Sleep(1000); }
                    }
                    else
                    {
                        // not a communication error, rethrow it
                        throw;
                    }
                }
                attemptCount++;
            }
        }
        
        internal void ExecuteMethod(Action method)
        {
            // Wraps the action so it returns null and follows the same retry rules.
            this.ExecuteMethod(() => { method(); return null; });
        }


        /// <summary>
        /// Guards proxy creation, and is static to match the shared proxy.
        /// </summary>
        private static Object _proxyLock = new Object();
		
    }
}
