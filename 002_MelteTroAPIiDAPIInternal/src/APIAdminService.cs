/*
 * Two WCF service classes that pass application names to AppSystem.Current: the admin service adds
 * or removes an application context depending on a flag, and the duplex service registers a folder
 * name on Connect and unregisters it on Disconnect. The admin service gets a new instance per
 * call, allows concurrent calls and routes faults through APIErrorHandler.
 */
using MelteTro.API;
using MelteTro.Core;
using System.ServiceModel;
using System.ServiceModel.Channels;
namespace MelteTro.API.iDAPIInternal
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    [ErrorBehavior(typeof(APIErrorHandler))]
    [CallbackBehavior(UseSynchronizationContext = false)]
	public class APIAdminService : IAPIAdminContract
    {
		public void UpdateAPIApplications(string APIAppName, bool addApp)
		{
			MelteTro.Core.DBSystemLog.WriteToLogFile("APILog.log", "APIAdminService UpdateAPIApplications : " + APIAppName);
			if (addApp)
			{
				AppSystem.Current.AddApplicationContext(APIAppName);
			}
			else
			{
				AppSystem.Current.RemoveApplicationContext(APIAppName);
			}
		}
    }

    public class APIDuplexService : IApiDuplexContract
    {
        public void Connect(string folderName)
        {
            AppSystem.Current.RegisterApplicationContext(folderName);
        }

        public void Disconnect(string folderName)
        {
            AppSystem.Current.UnRegisterApplicationContext(folderName);
        }
    }
}
