/*
 * WCF error handling for the API services: ErrorBehaviorAttribute is a service behaviour that
 * creates one instance of the given IErrorHandler type and installs it on every channel
 * dispatcher of the host, and APIErrorHandler writes each fault to APILog.log and the page error
 * log, leaving the fault sent to the client as WCF makes it.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using MelteTro.Core;

namespace MelteTro.API.iDAPIInternal
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ErrorBehaviorAttribute : Attribute, IServiceBehavior
    {
        private Type _errorHandlerType;

        public ErrorBehaviorAttribute(Type errorHandlerType)
        {
            _errorHandlerType = errorHandlerType;
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            IErrorHandler errorHandler = (IErrorHandler)Activator.CreateInstance(_errorHandlerType);
            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                ChannelDispatcher channelDispatcher = channelDispatcherBase as ChannelDispatcher;
                if (channelDispatcher != null)
                {
                    channelDispatcher.ErrorHandlers.Add(errorHandler);
                }
            }
        }
    }

    public class APIErrorHandler : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "APIErrorHandler HandleError " + error.ToString());
            PageError.LogError(error);
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
        }
    }
}
