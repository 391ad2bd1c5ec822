// Part of the Topshelf stand-in (see HostFactory.cs): the configurators Program.cs fills.
// Service account, start mode and recovery matter only to an installed Windows service; they are
// kept as given and have no effect on a console run.
using System;
using System.Collections.Generic;

namespace Topshelf
{
    public class HostSettings
    {
        public string ServiceName { get; internal set; }
        public string DisplayName { get; internal set; }
        public string Description { get; internal set; }
    }

    public class HostConfigurator
    {
        internal HostSettings Settings { get; } = new HostSettings();
        internal bool VirtualServiceAccount { get; private set; }
        internal bool AutomaticStart { get; private set; }
        internal ServiceRecoveryConfigurator Recovery { get; } = new ServiceRecoveryConfigurator();
        internal IServiceControl ServiceControl { get; private set; }

        public void SetServiceName(string name) => Settings.ServiceName = name;

        public void SetDisplayName(string name) => Settings.DisplayName = name;

        public void SetDescription(string description) => Settings.Description = description;

        public void RunAsVirtualServiceAccount() => VirtualServiceAccount = true;

        public void StartAutomatically() => AutomaticStart = true;

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            ServiceControl = service;
        }

        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure) => configure(Recovery);
    }

    internal interface IServiceControl
    {
        void Construct(HostSettings settings);
        void Start();
        void Stop();
    }

    public class ServiceConfigurator<T> : IServiceControl where T : class
    {
        private Func<HostSettings, T> _factory;
        private Action<T> _started;
        private Action<T> _stopped;
        private T _service;

        public void ConstructUsing(Func<HostSettings, T> factory) => _factory = factory;

        public void WhenStarted(Action<T> started) => _started = started;

        public void WhenStopped(Action<T> stopped) => _stopped = stopped;

        void IServiceControl.Construct(HostSettings settings) => _service = _factory(settings);

        /// <summary>
        /// A service configured without WhenStarted or WhenStopped does nothing on Start or Stop in
        /// this stub, and one without ConstructUsing fails only when Construct runs; Topshelf
        /// instead rejects such a configuration as invalid before it runs the service.
        /// </summary>
        void IServiceControl.Start() => _started?.Invoke(_service);

        void IServiceControl.Stop() => _stopped?.Invoke(_service);
    }

    public class ServiceRecoveryConfigurator
    {
        internal List<int> RestartDelaysInMinutes { get; } = new List<int>();
        internal int ResetPeriodInDays { get; private set; }

        public void RestartService(int delayInMinutes) => RestartDelaysInMinutes.Add(delayInMinutes);

        public void SetResetPeriod(int days) => ResetPeriodInDays = days;
    }
}
