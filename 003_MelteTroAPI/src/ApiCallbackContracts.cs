/*
 * Declares a duplex contract in which a client registers with Connect and leaves with Disconnect,
 * both keyed by a folder name, while the service calls back through IApiCallbackContract. Every
 * operation is one-way, so neither side waits for the other. EditorBrowsable Never hides both
 * contracts from editor member listings.
 */
using System.ComponentModel;
using System.ServiceModel;

namespace MelteTro.API
{
    [ServiceContract]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IApiCallbackContract
    {
        /// <summary>
        /// Carries a class name and an assembly name along with the same state values that
        /// IWorkflowAction.FireAction takes.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void FireWorkFlowAction(string className, string assemblyName, int intranetEntityID, int currentStateID, int intranetActorID, string workflowName, string stateName, int eventTypeID);

        [OperationContract(IsOneWay = true)]
        void TestConnection(string folderName);
    }

    [ServiceContract(Namespace = "ApiDuplexContract", CallbackContract = typeof(IApiCallbackContract))]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IApiDuplexContract
    {
        [OperationContract(IsOneWay = true)]
        void Connect(string folderName);

        [OperationContract(IsOneWay = true)]
        void Disconnect(string folderName);
    }

    public interface IWorkflowAction
    {
        void FireAction(int intranetEntityID,
                        int currentStateID,
                        int intranetActorID,
                        string workflowName,
                        string stateName,
                        int eventTypeID);
    }
}
