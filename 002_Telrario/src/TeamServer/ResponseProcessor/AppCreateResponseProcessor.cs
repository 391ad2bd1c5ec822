/*
 * Turns a team server response to an app-create request into a new status for the application and,
 * on success, the returned settings. Process branches on the response status and, for a successful
 * body, hands it to UpdateAppWithTeamServerResponse, which runs any reactions through
 * ProcessReactions before marking the app for analysis. Settings come back only when the app ends
 * in ShouldBeAnalyzed, and null comes back otherwise. Archived and DISABLE outcomes set their own
 * statuses, and every other failure logs one error and sets AppCreateFailed.
 */
using Telrario.Common.Logs;
using Telrario.Common.Serialization;
using Telrario.Common.SensorsMessages;
using Telrario.Common.TeamServerMessages.AppCreate;
using System;
using System.Collections.Generic;

namespace Telrario.TeamServer.ResponseProcessor
{
    public class AppCreateResponseProcessor : IAppCreateResponseProcessor
    {
        private static readonly global::NLog.ILogger Logger = NLogManager.CreateLogger("AppCreateResponseProcessor");

        /// <summary>
        /// A DISABLE reaction makes this return null with the status left at MetadataError, not
        /// AppCreateFailed.
        /// </summary>
        public AppCreationSettings Process(SensorsApplicationInfo app, TeamServerResponse tsResponse)
        {
            // Each path that breaks out of the switch sets this message for the single error log
            // after it.
            string message = "";
            switch (tsResponse.Status)
            {
                case ResponseStatus.Success:
                    try
                    {
                        // Only a JsonException from a malformed body is caught here, so other
                        // exceptions reach the caller.
                        AppCreateResponse appCreateResponse = JsonUtil.DeserializeObject<AppCreateResponse>(tsResponse.ResponseBody);
                        if (appCreateResponse.Success)
                        {
                            if (UpdateAppWithTeamServerResponse(app, appCreateResponse))
                            {
                                return appCreateResponse.Settings;
                            }
                            // Reached only when a reaction disabled the app, so the MetadataError
                            // status is kept and the shared failure handling is skipped.
                            return null;
                        }
                        message = "The response to the application creation message for " + app.AppName + " did not indicate success.";
                    }
                    catch (Newtonsoft.Json.JsonException ex)
                    {
                        message = string.Format("Could not deserialize AppCreate response for {0}. Error: {1}", app.AppName, ex);
                    }
                    break;

                // An archived app is logged at Info, not as an error, and returns before the
                // shared failure handling.
                case ResponseStatus.AppArchived:
                    Logger.Info("Telrario returned AppArchived for application '" + app.PhysicalPath + "'. This agent will not send further data for this application until the agent or server is restarted.");
                    app.Status = ApplicationStatus.Archived;
                    return null;

                default:
                    message = "AppCreate request failed for application [" + app.AppName + "]. The agent will not send further data for this application until the agent or server is restarted.";
                    break;
            }
            // Reached when the body can't be deserialized, when it reports Success as false, or
            // for any status other than Success and AppArchived.
            Logger.Error(message);
            app.Status = ApplicationStatus.AppCreateFailed;
            return null;
        }

        /// <summary>
        /// Returns false only when the reactions left the app in MetadataError; otherwise it stamps
        /// the app, stores the endorsed session and marks it ShouldBeAnalyzed.
        /// </summary>
        private static bool UpdateAppWithTeamServerResponse(SensorsApplicationInfo app, AppCreateResponse appCreateResponse)
        {
            IList<Reaction> reactions = appCreateResponse.Reactions;
            if (reactions != null)
            {
                ProcessReactions(app, reactions, out string errorMessage);

                // ProcessReactions reports a DISABLE only through app.Status, so the status is
                // read here rather than a return value.
                if (app.Status == ApplicationStatus.MetadataError)
                {
                    Logger.Warn(errorMessage);
                    return false;
                }
            }

            app.AppActivityLastUpdate = DateTime.Now;
            // The null-conditional chain stores null when the response has no Settings or no
            // Assess section.
            app.EndorsedSessionId = appCreateResponse.Settings?.Assess?.EndorsedSessionId;
            app.Status = ApplicationStatus.ShouldBeAnalyzed;

            // The lambda overload builds the message only when Info logging is enabled.
            Logger.Info(() => {
                return string.Format("Handled application creation response. Current session for '{0}' is {1}. Application status is now {2}.",
                                        app.AppName,
                                        app.EndorsedSessionId ?? "<null>",
                                        app.Status);
            });
            return true;
        }

        /// <summary>
        /// Logs each reaction at its mapped level and disables the app on DISABLE, appending one
        /// sentence per DISABLE reaction to errorMessage. For example, two DISABLE reactions yield
        /// two concatenated sentences.
        /// </summary>
        private static void ProcessReactions(SensorsApplicationInfo app, IList<Reaction> reactions, out string errorMessage)
        {
            errorMessage = string.Empty;
            foreach (var reaction in reactions)
            {
                string logMessage = string.Format("AppCreate Reaction Operation:'{0}' Message:'{1}'.",
                    reaction.Operation,
                    reaction.Message);

                // A reaction mapped to LoggingDisabled matches no case below and is not logged.
                TelrarioLogLevel level = ConvertLogLevel(reaction.Level);
                switch (level)
                {
                    case TelrarioLogLevel.Error:
                        Logger.Error(logMessage);
                        break;
                    case TelrarioLogLevel.Warning:
                        Logger.Warn(logMessage);
                        break;
                    case TelrarioLogLevel.Info:
                        Logger.Info(logMessage);
                        break;
                    case TelrarioLogLevel.Debug:
                        Logger.Debug(logMessage);
                        break;
                    case TelrarioLogLevel.Verbose:
                        Logger.Trace(logMessage);
                        break;
                }

                if (reaction.Operation == Operation.DISABLE)
                {
                    errorMessage += "DISABLE" + " Operation received for application:'" + app.AppName + "'. Message:'" + reaction.Message + "'.";
                    app.Status = ApplicationStatus.MetadataError;
                }
            }
        }

        /// <summary>
        /// Maps the server's level names onto the agent's levels, for example TRACE to Verbose. Any
        /// value not listed falls back to Warning.
        /// </summary>
        public static TelrarioLogLevel ConvertLogLevel(Common.TeamServerMessages.ServerStartup.TeamServerLogLevel level)
        {
            switch (level)
            {
                case Common.TeamServerMessages.ServerStartup.TeamServerLogLevel.DEBUG:
                    return TelrarioLogLevel.Debug;

                case Common.TeamServerMessages.ServerStartup.TeamServerLogLevel.DISABLED:
                    return TelrarioLogLevel.LoggingDisabled;

                case Common.TeamServerMessages.ServerStartup.TeamServerLogLevel.ERROR:
                    return TelrarioLogLevel.Error;

                case Common.TeamServerMessages.ServerStartup.TeamServerLogLevel.INFO:
                    return TelrarioLogLevel.Info;

                case Common.TeamServerMessages.ServerStartup.TeamServerLogLevel.TRACE:
                    return TelrarioLogLevel.Verbose;

                case Common.TeamServerMessages.ServerStartup.TeamServerLogLevel.WARN:
                    return TelrarioLogLevel.Warning;

                default:
                    return TelrarioLogLevel.Warning;
            }
        }
    }
}
