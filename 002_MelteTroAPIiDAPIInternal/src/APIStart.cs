/*
 * Starts the main site's side of the API: hosts InternalContractsService, APIDuplexService and
 * APIAdminService through HostHelper at the addresses 003 builds from the site folder, the parent
 * of the main site's folder, on the transport APITransport picks, and adds the installed apps to
 * AppSystem. The main site calls Start from its Global.asax Application_Start.
 */
using System;
using System.IO;
using System.ServiceModel;
using MelteTro.Core;

namespace MelteTro.API.iDAPIInternal
{
	public static class APIStart
	{
		public static void Start()
		{
			string site = new DirectoryInfo(InternalApplication.PhysicalApiInstallPath).Parent.Parent.Name;
			DBSystemLog.WriteToLogFile(true, "APILog.log", "APIStart Start site=" + site + " address=" + APITransport.BaseAddress(APITransport.Service));

			// The service gets 003's client binding; the callback keeps the default binding 003 uses.
			HostHelper<InternalContractsService>.EndpointBinding = APITransport.InternalServiceBinding();
			HostHelper<APIDuplexService>.EndpointBinding = APITransport.Binding(new NetNamedPipeBinding());
			HostHelper<APIAdminService>.EndpointBinding = APITransport.Binding(new NetNamedPipeBinding());

			HostHelper<InternalContractsService>.ActivateService(new Uri(APITransport.BaseAddress(APITransport.Service) + "/API/" + site + "/APIInternalService"));
			HostHelper<APIDuplexService>.ActivateService(new Uri(APITransport.BaseAddress(APITransport.Callback) + "/API/Callback/" + site + "/CallbackService"));
			HostHelper<APIAdminService>.ActivateService(new Uri(APITransport.BaseAddress(APITransport.Admin) + "/API/" + site + "/APIAdminService"));

			foreach (string folder in ApplicationList.ListApplications().Keys)
			{
				AppSystem.Current.AddApplicationContext(folder);
			}
		}
	}
}
