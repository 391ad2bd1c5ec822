/*
 * Answers a request for the child directories of the IIS application at a given physical path,
 * which it looks up through the shared IServiceData. A response is built in every case. When no
 * IIS server is loaded, or no application matches the path, a warning is logged and the payload
 * goes back with Success not set and no directories.
 */
using Telrario.AgentServices.Pipes.Responses;
using Telrario.Common.Logs;
using Telrario.Common.SensorsMessages;
using NLog;

namespace Telrario.AgentServices.Pipes.Messages
{
    public class AppChildDirectoriesRequestHandler : IAppChildDirectoriesRequestHandler
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(AppChildDirectoriesRequestHandler));
        private readonly IServiceData _serviceData;
        
        public AppChildDirectoriesRequestHandler(
            IServiceData serviceData)
        {
            _serviceData = serviceData;
        }

        public AppChildDirectoriesResponse GetResponse(string path)
        {
            // The payload is created before any lookup so that both failure branches still have
            // one to return.
            var payload = new ChildDirectoryList();

            Logger.Trace(() => "Processing AppChildDirectoriesRequest request for application: " + path);

            var server = _serviceData.IISFullServer;
            if (server == null)
            {
                Logger.Warn("Received AppChildDirectoriesRequest but IIS server was null.");
            }
            else
            {
                var siteApp =  server.Applications.GetByPhysicalPath(path);
                if (siteApp == null)
                {
                    Logger.Warn("Received AppChildDirectoriesRequest but did not have record of application for IIS server.");
                } else
                {
                    payload.Success = true;
                    payload.Directories = siteApp.Directories;

                    // The ?. keeps a null directory list from throwing here; the count then shows
                    // up blank in the log.
                    Logger.Debug(() => $"Returning {payload.Directories?.Count} child directories for application: {path}" );
                }
            }

            Logger.Trace(() => "Processed AppChildDirectoriesRequest request for application: " + path);

            return new AppChildDirectoriesResponse(payload);
        }
    }
}
