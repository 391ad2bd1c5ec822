/*
 * Talks to a local service over a named pipe and turns each remote query into one short request.
 * The constructor builds one channel factory for a fixed pipe address. Each public query calls
 * GetTrayService to open a new channel on that shared factory, makes one call, and disposes the
 * wrapper with using. CommunicationException and TimeoutException become ServiceCommException, and
 * any other exception passes through. Dispose closes the shared factory, so no query should run
 * after it.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using Telrario.RemoteServices;
using Telrario.RemoteServices.DataContracts.Messages;
using Telrario.RemoteServices.DataContracts;

namespace QuanoBex.Model.ServiceCommClient
{
    public class PipeCommClient : ICommClient, IDisposable
    {
        /// <summary>
        /// Shared by every query to make a new channel per request; Dispose closes it and sets it
        /// to null.
        /// </summary>
        private ChannelFactory<IRemoteTrayService> _remoteChannelFactory;
        private EndpointAddress _serviceEndpoint;
        /// <summary>
        /// Lets Dispose run its work once, so a repeated Dispose call does nothing.
        /// </summary>
        private bool _disposed = false;

        public PipeCommClient()
        {
            var binding = new NetNamedPipeBinding();
            // Security is switched off on this binding, so the service must use a matching binding
            // or the channel will fail.
            binding.Security.Mode = NetNamedPipeSecurityMode.None;

            // The pipe address is fixed, and the client and service must agree on it exactly.
            _serviceEndpoint = new EndpointAddress("net.pipe://localhost/TelrarioNetRemoteSvc/RemoteTray_108467");
            _remoteChannelFactory = new ChannelFactory<IRemoteTrayService>(binding);
        }

        public RemoteClient<IRemoteTrayService> GetTrayService()
        {
            // Each call makes its own channel on the shared factory. The caller owns the returned
            // wrapper and must dispose it, as every query in this class does with using.
            return new RemoteClient<IRemoteTrayService>(_remoteChannelFactory.CreateChannel(_serviceEndpoint));
        }

        public AgentConfigSettings GetConfigSettings()
        {
            try
            {
                // The using sits inside the try, so the two caught exception types are wrapped
                // whether they come from the call itself or from disposing the wrapper.
                using (var client = GetTrayService())
                {
                    return client.Channel.GetConfigSettings();
                }
            }
            catch (CommunicationException exception)
            {
                throw new ServiceCommException("Error connecting to DotnetAgentService - " + exception.Message, exception);
            }
            catch (TimeoutException exception)
            {
                throw new ServiceCommException("Error timeout exceeded connecting to DotnetAgentService - " + exception.Message, exception);
            }
        }

        public TeamServerStatus GetTeamServerStatus()
        {
            try
            {
                using (var client = GetTrayService())
                {
                    return client.Channel.GetTeamServerStatus();
                }
            }
            catch (CommunicationException exception)
            {
                throw new ServiceCommException("Error connecting to DotnetAgentService - " + exception.Message, exception);
            }
            catch (TimeoutException exception)
            {
                throw new ServiceCommException("Error timeout exceeded connecting to DotnetAgentService - " + exception.Message, exception);
            }
        }

        public ServiceSensorStatus GetServiceSensorStatus()
        {
            try
            {
                using (var client = GetTrayService())
                {
                    return client.Channel.GetServiceSensorStatus();
                }
            }
            catch (CommunicationException exception)
            {
                throw new ServiceCommException("Error connecting to DotnetAgentService - " + exception.Message, exception);
            }
            catch (TimeoutException exception)
            {
                throw new ServiceCommException("Error timeout exceeded connecting to DotnetAgentService - " + exception.Message, exception);
            }
        }

        /// <summary>
        /// One channel serves either branch. The server type only picks which remote operation is
        /// called.
        /// </summary>
        public List<TrayApplication> GetApplications(ServerType serverType)
        {
            try
            {
                using (var client = GetTrayService())
                {
                    // Only full IIS uses GetApplications. Every other server type goes to the IIS
                    // Express list.
                    if (serverType == ServerType.IIS_Full)
                    {
                        return client.Channel.GetApplications();
                    }
                    return client.Channel.GetIISExpressApplications();
                }
            }
            catch (CommunicationException exception)
            {
                throw new ServiceCommException("Error connecting to DotnetAgentService - " + exception.Message, exception);
            }
            catch (TimeoutException exception)
            {
                throw new ServiceCommException("Error timeout exceeded connecting to DotnetAgentService - " + exception.Message, exception);
            }
        }

        public List<TrayAppPool> GetApplicationPools()
        {
            try
            {
                using (var client = GetTrayService())
                {
                    return client.Channel.GetApplicationPools();
                }
            }
            catch (CommunicationException exception)
            {
                throw new ServiceCommException("Error connecting to DotnetAgentService - " + exception.Message, exception);
            }
            catch (TimeoutException exception)
            {
                throw new ServiceCommException("Error timeout exceeded connecting to DotnetAgentService - " + exception.Message, exception);
            }
        }

        public List<ServiceMessage> GetQueuedMessages(DateTime lastMessageQueueRequest)
        {
            try
            {
                using (var client = GetTrayService())
                {
                    // The caller's timestamp goes to the service unchanged.
                    return client.Channel.GetQueuedMessages(lastMessageQueueRequest);
                }
            }
            catch (CommunicationException exception)
            {
                throw new ServiceCommException("Error connecting to DotnetAgentService - " + exception.Message, exception);
            }
            catch (TimeoutException exception)
            {
                throw new ServiceCommException("Error timeout exceeded connecting to DotnetAgentService - " + exception.Message, exception);
            }
        }

        /// <summary>
        /// Follows the dispose pattern: when disposing is false, only the flag is set and the
        /// managed factory is left alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_remoteChannelFactory != null)
                    {

                        _remoteChannelFactory.Close();
                        // Clearing the field means a later GetTrayService call can't reuse the
                        // closed factory, so this client must not be used after Dispose.
                        _remoteChannelFactory = null;
                    }
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the garbage collector that no finalization is needed once cleanup has run.
            GC.SuppressFinalize(this);
        }
    }
}
