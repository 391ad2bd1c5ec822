/*
 * A disposable manager that is started, then asked for app pools to report.
 */
using System;
using Telrario.AgentServices.Model;

namespace Telrario.AgentServices.AppManager
{
    public interface ITelrarioAppManager : IDisposable
    {
        void Start();
        AppPoolInfo[] GetAppPoolsForReporting();
    }
}
