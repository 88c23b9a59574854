/*
 * Chooses the transport of the internal service and callback endpoints for both ends. When the
 * appSetting named by SettingName holds host:port, the endpoints go on net.tcp at that address
 * with NetTcpBinding (no security, buffered, the size limits and reader quotas of the named-pipe
 * binding it stands in for). Mono cannot share a port between service hosts, so each service takes
 * its own: the setting's port plus the service's offset. Without the setting they stay on the
 * local named pipe.
 */
using System;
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

        /// <summary>
        /// The binding of the internal service, for this client and for the host that serves it.
        /// </summary>
        public static Binding InternalServiceBinding()
        {
            // Responses are streamed while requests stay buffered, and every size limit and
            // reader quota is raised to its maximum, so large replies such as file
            // dictionaries or the GetIdFiles stream are not rejected by the default limits.
            // Binding swaps in buffered net.tcp with the same limits when configured.
            return Binding(new NetNamedPipeBinding()
            {
                TransferMode = TransferMode.StreamedResponse,
                MaxReceivedMessageSize = Int32.MaxValue, // Largest Message length - approximately 2GB
                ReaderQuotas =
                    {
                        MaxDepth = Int32.MaxValue,
                        MaxStringContentLength = Int32.MaxValue,
                        MaxArrayLength = Int32.MaxValue,
                        MaxBytesPerRead = Int32.MaxValue,
                        MaxNameTableCharCount = Int32.MaxValue
                    },
                MaxBufferSize = Int32.MaxValue, // Largest Buffer Size - approximately 2GB
                MaxBufferPoolSize = Int64.MaxValue // Largest Buffer Pool Size - approximately 9ExaBytes
            });
        }
    }
}
