/*
 * The admin contract the main site calls to add or remove an add-on application's context by
 * name; APIAdminService implements it.
 */
using System.ServiceModel;

namespace MelteTro.API.iDAPIInternal
{
    [ServiceContract(Namespace = "APIAdminContract")]
    public interface IAPIAdminContract
    {
        [OperationContract]
        void UpdateAPIApplications(string APIAppName, bool addApp);
    }
}
