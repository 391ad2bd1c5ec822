/*
 * Describes one application shown in the tray as a serializable data contract that raises
 * PropertyChanged whenever its notifying setters run, so bound views refresh; a static helper
 * turns an ApplicationStatus into a user-facing message.
 */
using Telrario.Common.SensorsMessages;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Telrario.RemoteServices.DataContracts
{
    [DataContract]
    public class TrayApplication : INotifyPropertyChanged
    {
        private string _applicationName;
        private bool _agentAttached;
        private int _urlsAnalyzed;
        private DateTime _lastActivity;
        private ApplicationStatus _status;

        #region Properties

        /// <summary>
        /// A plain auto-property, so unlike the other members, changing it raises no
        /// PropertyChanged event.
        /// </summary>
        [DataMember(Order = 0)]
        public string PhysicalPath { get; set; }

        [DataMember(Order = 1)]
        public string ApplicationName
        {
            get { return _applicationName; }
            set
            {
                _applicationName = value;
                // Raised on every set, even when the value is unchanged; the string must match the
                // property name for bindings to pick up the change.
                NotifyPropertyChanged("ApplicationName");
            }
        }

        [DataMember(Order = 2)]
        public bool AgentAttached
        {
            get { return _agentAttached; }
            set
            {
                _agentAttached = value;
                NotifyPropertyChanged("AgentAttached");
            }
        }

        [DataMember(Order = 3)]
        public int UrlsAnalyzed
        {
            get { return _urlsAnalyzed; }
            set
            {
                _urlsAnalyzed = value;
                NotifyPropertyChanged("UrlsAnalyzed");
            }
        }

        /// <summary>
        /// Order 4 places this value between UrlsAnalyzed and Status in the serialized contract, so
        /// changing an Order value changes the serialized layout.
        /// </summary>
        [DataMember(Order = 4)]
        public DateTime LastActivity
        {
            get { return _lastActivity; }
            set
            {
                _lastActivity = value;
                NotifyPropertyChanged("LastActivity");
            }
        }

        [DataMember(Order = 5)]
        public ApplicationStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                NotifyPropertyChanged("Status");
            }
        }
        #endregion Properties

        #region INotifyPropertyChanged

        /// <summary>
        /// Listeners subscribe here; the setters of ApplicationName, AgentAttached, UrlsAnalyzed,
        /// LastActivity and Status all route through NotifyPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and the call is skipped.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// returns message for status
        /// </summary>
        public static string GetApplicationMessageForStatus(ApplicationStatus status)
        {
            // Only six statuses get text; for example, Archived yields the message about the
            // application not being analyzed.
            switch (status)
            {
                case ApplicationStatus.Unreported:
                    return "Application has not been loaded by the web server.";
                case ApplicationStatus.AppCreateFailed:
                    return "Agent failed to report application to Telrario.";
                case ApplicationStatus.Archived:
                    return "Application is archived on Telrario and will not be analyzed.";
                case ApplicationStatus.MetadataError:
                    return "Application is missing required or has invalid metadata. Application will not be analyzed.";
                case ApplicationStatus.ServerStartFailed:
                    return "Agent failed to report server to Telrario. Applications will not be analyzed.";
                case ApplicationStatus.Error:
                    return "Agent sensors failed to initialize within application. Check logs for errors.";
                default:
                    // Any status not matched above returns null, so callers must handle a missing
                    // message.
                    return null;
            }
        }
    }
}
