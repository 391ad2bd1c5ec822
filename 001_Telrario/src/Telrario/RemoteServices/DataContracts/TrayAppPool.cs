/*
 * Holds one application pool's details (name, pipeline mode, CLR version, identity, user, status
 * and application names) as a data contract that can be serialized and bound to a UI. Each
 * serialized setter raises PropertyChanged so listeners refresh. Status turns the PoolStatus enum
 * into display text. Update merges a newer snapshot into this instance, assigning only the values
 * that differ so that unchanged properties raise no events.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Telrario.RemoteServices.DataContracts
{
    [DataContract]
    public class TrayAppPool : System.ComponentModel.INotifyPropertyChanged
    {

        private string _name;
        [DataMember(Order = 0)]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private string _pipeline;
        [DataMember(Order = 1)]
        public string PipelineMode
        {
            get
            {
                return _pipeline;
            }
            set
            {
                _pipeline = value;
                NotifyPropertyChanged("PipelineMode");
            }
        }

        private string _clr;
        [DataMember(Order = 2)]
        public string ClrVersion
        {
            get
            {
                return _clr;
            }
            set
            {
                _clr = value;
                NotifyPropertyChanged("ClrVersion");
            }
        }

        /// <summary>
        /// Derived from the Applications array, so it has no setter of its own; the Applications
        /// setter raises this name instead.
        /// </summary>
        public int AppCount
        {
            get
            {
                return _applications.Length;
            }
        }

        private string _identity;
        [DataMember(Order = 3)]
        public string Identity
        {
            get
            {
                return _identity;
            }
            set
            {
                _identity = value;
                NotifyPropertyChanged("Identity");
            }
        }


        private string _user;
        [DataMember(Order = 4)]
        public string User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
                NotifyPropertyChanged("User");
            }
        }


        private AppPoolStatus _poolStatus;
        [DataMember(Order = 5)]
        public AppPoolStatus PoolStatus
        {
            get
            {
                return _poolStatus;
            }
            set
            {
                _poolStatus = value;
                // Raises "Status" rather than "PoolStatus" because the Status text is computed
                // from this value and is the one that needs refreshing when it changes.
                NotifyPropertyChanged("Status");
            }
        }

        private string[] _applications;
        [DataMember(Order = 6)]
        public string[] Applications
        {
            get
            {
                return _applications;
            }
            set
            {
                _applications = value;
                // Raises "AppCount" because the count is read from this array.
                NotifyPropertyChanged("AppCount");
            }
        }

        public TrayAppPool()
        {
            // Starts with an empty array so AppCount reads 0 on a new instance.
            Applications = new string[0];
        }

        /// <summary>
        /// Maps each listed enum value to fixed text. Any value not listed falls to the default, so
        /// a value with no case of its own reads "Will Be Analyzed".
        /// </summary>
        public string Status
        {
            get
            {
                switch(PoolStatus)
                    
                {
                    case AppPoolStatus.ProfilerAttached:
                        return "Attached & Analyzed";
                    case AppPoolStatus.AttachedAndDenylisted:
                        return "Attached & Denylisted";
                    case AppPoolStatus.AttachedAndBlockedByAllowlist:
                        return "Attached & Not Allowlisted";
                    case AppPoolStatus.Shutdown:
                        return "Shutdown";
                    case AppPoolStatus.Error:
                        return "Analysis Error";
                    case AppPoolStatus.Denylisted:
                        return "Denylisted";
                    case AppPoolStatus.BlockedByAllowlist:
                        return "Not Allowlisted";
                    case AppPoolStatus.NotAnalyzedDueToClr2:
                        return "Not Analyzed (CLR2)";
                    case AppPoolStatus.NotAnalyzedNoManaged:
                        return "Not Analyzed (No Managed Code)";
                    case AppPoolStatus.NotAnalyzedOutOfSupport:
                        return "Not Analyzed (Out Of Support)";
                    case AppPoolStatus.NotSupported:
                        return "Not Supported";
                    default:
                        return "Will Be Analyzed";

                }
            }
        }

        /// <summary>
        /// Has no DataMember attribute, so it is not serialized, and Update does not copy it.
        /// </summary>
        public bool Matched
        {
            get;
            set;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is subscribed. Any name can be passed, which is how the
        /// setters notify a different property from the one they set.
        /// </summary>
        public void NotifyPropertyChanged(String propertyName)
        {
            if(PropertyChanged == null)
                return;
 
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion


        /// <summary>
        /// Copies values through the property setters, so each change raises its notification. Name
        /// and Matched are never copied, which keeps this instance's identity. The Applications
        /// array is replaced only when its length differs. For example, ["a","b"] updated with
        /// ["c","d"] keeps ["a","b"], because both have count 2.
        /// </summary>
        public void Update(TrayAppPool newAppPool)
        {

            if(  newAppPool.AppCount != AppCount ) 
            {
                Applications = newAppPool.Applications;
            }

            if (newAppPool.ClrVersion != ClrVersion)
            {
                ClrVersion = newAppPool.ClrVersion;
            }

            if( newAppPool.Identity != Identity)
            {
                Identity = newAppPool.Identity;
            }

            if( newAppPool.PipelineMode != PipelineMode)
            {
                PipelineMode = newAppPool.PipelineMode;
            }

            // Comparing before assigning keeps an unchanged status from raising a Status
            // notification.
            if(newAppPool.PoolStatus != PoolStatus)
            {
                PoolStatus = newAppPool.PoolStatus;
            }
            if (newAppPool.User != User)
            {
                User = newAppPool.User;
            }
        }
    }
}
