/*
 * Chooses the transport of the internal service and callback endpoints for both ends. When the
 * appSetting named by SettingName holds host:port, the endpoints go on net.tcp at that address
 * with NetTcpBinding (no security, buffered, the size limits and reader quotas of the named-pipe
 * binding it stands in for). Mono cannot share a port between service hosts, so each service takes
 * its own: the setting's port plus the service's offset. Without the setting they stay on the
 * local named pipe.
 */
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace MelteTro.API
{
    public static class APITransport
    {
        public const string SettingName = "MelteTro.API.TcpAddress";

        static readonly string TcpAddress = ConfigurationManager.AppSettings[SettingName];

        /// <summary>
        /// Port offsets of the internal service, the callback service and the admin service.
        /// </summary>
        public const int Service = 0, Callback = 1, Admin = 2;

        /// <summary>
        /// The scheme and authority that the /API/... path of the service's endpoint follows.
        /// </summary>
        public static string BaseAddress(int portOffset)
        {
            string tcpAddress = TcpAddress;
            if (string.IsNullOrEmpty(tcpAddress))
            {
                return "net.pipe://localhost";
            }
            int colon = tcpAddress.LastIndexOf(':');
            return "net.tcp://" + tcpAddress.Substring(0, colon + 1) + (int.Parse(tcpAddress.Substring(colon + 1)) + portOffset);
        }

        /// <summary>
        /// Returns pipeBinding itself without the setting, otherwise the elements of a NetTcpBinding
        /// with its limits. The transaction flow element is left out: on Mono, opening it leaves a
        /// transaction current on the opening thread, in which later SqlClient connections enlist.
        /// </summary>
        public static Binding Binding(NetNamedPipeBinding pipeBinding)
        {
            if (string.IsNullOrEmpty(TcpAddress))
            {
                return pipeBinding;
            }

            var tcpBinding = new NetTcpBinding(SecurityMode.None)
            {
                TransferMode = TransferMode.Buffered,
                MaxReceivedMessageSize = pipeBinding.MaxReceivedMessageSize,
                MaxBufferSize = pipeBinding.MaxBufferSize,
                MaxBufferPoolSize = pipeBinding.MaxBufferPoolSize
            };
            pipeBinding.ReaderQuotas.CopyTo(tcpBinding.ReaderQuotas);
            BindingElementCollection elements = tcpBinding.CreateBindingElements();
            elements.Remove<TransactionFlowBindingElement>();
            return new CustomBinding(elements);
        }
    }
}
