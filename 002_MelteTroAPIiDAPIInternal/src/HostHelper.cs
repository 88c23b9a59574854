/*
 * Hosts a WCF service type T and keeps it running. ActivateService builds a host, opens it, stores
 * it in a static dictionary keyed by the type name and hooks the host's Closed and Faulted events.
 * Both handlers read the dead host's base addresses and call ActivateService again with them, so a
 * closed or faulted host is replaced by a new one on the same addresses. Calling ActivateService
 * while a host is stored first unhooks that host's handlers and closes it, or aborts it if
 * faulted, before opening the replacement. ExtendedServiceHost adds helpers for checking and
 * adding metadata exchange endpoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using MelteTro.Core;
using System.Security.Principal;
using System.Threading;
using System.Net.Mail;
using System.Net.Mime;
using System.Web;
using MelteTro.FileSystem;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using MelteTro.API;


namespace MelteTro.API.iDAPIInternal
{
	internal class ExtendedServiceHost<T> : System.ServiceModel.ServiceHost
	{
		private static ExtendedServiceHost<T> WcfServiceHost { get; set; }

		public ExtendedServiceHost() : base(typeof(T)) { }

        // this will only create a new servicehost for this instance
		public ExtendedServiceHost(params Uri[] baseAddresses)
			: base(typeof(T), baseAddresses) { }

		/// <summary>
		/// Reports HttpGetEnabled of the host's ServiceMetadataBehavior, or false when none is
		/// configured, since a new behavior has it off; the setter ignores its value.
		/// </summary>
		public bool EnableMexEndPoints
		{
			get
			{
				ServiceMetadataBehavior metadata = this.Description.Behaviors.Find<ServiceMetadataBehavior>();

				if (metadata == null)
					metadata = new ServiceMetadataBehavior();

				return metadata.HttpGetEnabled;
			}
			set
			{
			}
		}

		public bool HasMexEndPoints
		{
			get
			{
				// True when at least one endpoint uses the IMetadataExchange contract, whatever
				// its binding.
				return this.Description.Endpoints.Where(a => a.Contract.ContractType == typeof(IMetadataExchange)).Any();
			}
		}

		/// <summary>
		/// Adds one relative endpoint named mex per base address, with a binding chosen by the
		/// address scheme; addresses with any other scheme get no endpoint.
		/// </summary>
		public void AddAllMexEndPoints()
		{
			foreach (Uri baseAddress in this.BaseAddresses)
			{
				Binding binding = null;
                
				switch (baseAddress.Scheme)
				{
					case "http":
						binding = new WSHttpBinding();
						break;

					case "https":
						binding = new WSHttpBinding(SecurityMode.Transport);
						break;

					case "net.tcp":
						// TCP and named pipe metadata use a custom binding built from the
						// transport element alone.
						binding = new CustomBinding(new TcpTransportBindingElement());
						break;

					case "net.pipe":
						binding = new CustomBinding(new NamedPipeTransportBindingElement());
						break;
				}

				if (binding != null)
					this.AddServiceEndpoint(typeof(IMetadataExchange), binding, "mex");
			}
		}
	}

	public static class HostHelper<T> where T : class 
	{
        /// <summary>
        /// Holds at most one host, under typeof(T).ToString(); being a static field of a generic
        /// class, each HostHelper&lt;T&gt; type has its own dictionary.
        /// </summary>
        private static Dictionary<string, ExtendedServiceHost<T>> ServiceHostInstance = new Dictionary<string, ExtendedServiceHost<T>>();

        /// <summary>
        /// When set, every base address gets an endpoint on this binding for each service contract
        /// T implements; when null, endpoints come from configuration.
        /// </summary>
        public static Binding EndpointBinding { get; set; }

		public static void ActivateService()
		{
			// Passing null to the params overload gives a null array, which selects the
			// parameterless host constructor below.
			HostHelper<T>.ActivateService(null);
		}

		public static void ActivateService(params Uri[] baseAddresses)
		{
			try
			{
                if (ServiceHostInstance.ContainsKey(typeof(T).ToString()))
                {
                    ExtendedServiceHost<T> wcfServiceHost = ServiceHostInstance[typeof(T).ToString()];
                    // The entry is removed and the host's handlers unhooked before Close: closing
                    // raises the host's Closed event, whose handler would call ActivateService
                    // again and open a second host on the addresses this call opens below.
                    ServiceHostInstance.Remove(typeof(T).ToString());

                    if (wcfServiceHost != null)
                    {
						MelteTro.Core.DBSystemLog.WriteToLogFile(true, "APILog.log", "HostHelper ActivateService service RESTARTING for " + typeof(T).ToString());
                        wcfServiceHost.Closed -= new EventHandler(Host_StateClosed);
                        wcfServiceHost.Faulted -= new EventHandler(Host_StateFaulted);
                        bool closed = false;
                        // Close is skipped for a faulted host, and the finally block aborts the
                        // host whenever Close was skipped or threw.
                        try
                        {
                            if (wcfServiceHost.State != CommunicationState.Faulted)
                            {
                                wcfServiceHost.Close();
                                closed = true;
                            }
                        }
                        finally
                        {
                            if (!closed)
                            {
                                wcfServiceHost.Abort(); 
                            }
                        }
                    }
					MelteTro.Core.DBSystemLog.WriteToLogFile(true, "APILog.log", "HostHelper ActivateService service REMOVED for " + typeof(T).ToString());
                }

				MelteTro.Core.DBSystemLog.WriteToLogFile(true, "APILog.log", "HostHelper ActivateService service HOSTED for " + typeof(T).ToString());
                ExtendedServiceHost<T> serverHost;
                if (baseAddresses == null)
                {
                    serverHost = new ExtendedServiceHost<T>();
                }
                else
                {
                    serverHost = new ExtendedServiceHost<T>(baseAddresses);
                    foreach (Type contract in typeof(T).GetInterfaces().Where(i => EndpointBinding != null && i.IsDefined(typeof(ServiceContractAttribute), false)))
                    {
                        foreach (Uri address in baseAddresses)
                        {
                            serverHost.AddServiceEndpoint(contract, EndpointBinding, address);
                        }
                    }
                    // Mono's ServiceHost takes no service behaviour attribute but ServiceBehavior from
                    // the class, so the others, such as ErrorBehavior, are added here.
                    foreach (IServiceBehavior behavior in typeof(T).GetCustomAttributes(typeof(IServiceBehavior), true).Cast<IServiceBehavior>().Where(b => !serverHost.Description.Behaviors.Contains(b.GetType())))
                    {
                        serverHost.Description.Behaviors.Add(behavior);
                    }
                }
                serverHost.Open();

                // Handlers are attached only after Open returns, so a failure during Open never
                // reaches the restart handlers and lands in the catch below.
                serverHost.Closed += new EventHandler(Host_StateClosed);
                serverHost.Faulted += new EventHandler(Host_StateFaulted);

                // A host that did not reach Opened is not stored; the method waits 500 ms and
                // calls itself again with the same addresses.
                if (serverHost.State == CommunicationState.Opened)
                {
					MelteTro.Core.DBSystemLog.WriteToLogFile(true, "APILog.log", "HostHelper ActivateService<" + typeof(T).ToString() + "> : end point created successfully.");
                    ServiceHostInstance[typeof(T).ToString()] = serverHost;
                }
                else
                {
					MelteTro.Core.DBSystemLog.WriteToLogFile(true, "APILog.log", "Host falied to open: " + typeof(T).ToString());
                    System.Threading.Thread.Sleep(500); // resleep for .5 sec
                    HostHelper<T>.ActivateService(baseAddresses);
                }
			}
            catch (Exception ex)
            {
				// Exceptions are logged and not rethrown, so a caller is not told that the service
				// failed to start.
				MelteTro.Core.DBSystemLog.WriteToLogFile(true, "APILog.log", "HostHelper ActivateService<" + typeof(T).ToString() + "> : Error while trying to open the service for hosting. " + ex.Message);
                PageError.LogError(ex);
            }
		}


		private static void Host_StateFaulted(object sender, EventArgs e)
		{
			MelteTro.Core.DBSystemLog.WriteToLogFile(true, "APILog.log", "HostHelper Host_StateFaulted called on Service hosting " + typeof(T).ToString() + ". Now closing.");
			try {
				ServiceHost svcHost = (ServiceHost)sender;
				// Addresses are copied before Abort so the replacement can open on the same
				// endpoints. Abort raises Closed, so the Closed handler is unhooked first, or it
				// would open a replacement of its own.
				Uri[] baseAddresses = svcHost.BaseAddresses.ToArray();

				svcHost.Closed -= new EventHandler(Host_StateClosed);
				svcHost.Abort();
				HostHelper<T>.ActivateService(baseAddresses);
			}
			catch (Exception ex)
			{ 
				MelteTro.Core.DBSystemLog.WriteToLogFile(true, "APILog.log", "Error while trying to restart Service hosting in faulted state " + typeof(T).ToString() + ". " + ex.Message);
				PageError.LogError(ex);
			}              
		}

		private static void Host_StateClosed(object sender, EventArgs e)
		{   
			MelteTro.Core.DBSystemLog.WriteToLogFile(true, "APILog.log", "Service hosting " + typeof(T).ToString() + " has been closed. Now attempting to re open the service.");			
            try {
				ServiceHost svcHost = (ServiceHost)sender;
				// The closed host's addresses are reused, so the new host listens where the old
				// one did.
				Uri[] baseAddresses = svcHost.BaseAddresses.ToArray();
                HostHelper<T>.ActivateService(baseAddresses);
            }
            catch (Exception ex)
            {
				MelteTro.Core.DBSystemLog.WriteToLogFile(true, "APILog.log", "Error while trying to restart Service hosting in closed state " + typeof(T).ToString() + ". " + ex.Message);
                PageError.LogError(ex);           
            }
		}
    }
}
