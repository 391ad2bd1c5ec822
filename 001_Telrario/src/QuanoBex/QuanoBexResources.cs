/*
 * Exposes the tray's localized strings and embedded images as static properties. Each string
 * property asks the ResourceManager for the entry whose name matches the property, taken through
 * nameof, so renaming a property changes the key it reads. Each image property opens the embedded
 * file and wraps it in a new Bitmap or Icon on every access. Nothing is cached here, so every call
 * gives the caller a fresh object.
 */
using System.Drawing;
using System.IO;
using System.Resources;

namespace QuanoBex
{
    /// <summary>
    /// The tray's texts (QuanoBexResources.resx) and images (Resources/*, embedded as files). The
    /// images are blank placeholders: there is no art in the repository.
    /// </summary>
    internal static class QuanoBexResources
    {
        /// <summary>
        /// Reads the "QuanoBex.QuanoBexResources" resource set from this assembly; lookups use the
        /// current UI culture and fall back to the neutral resources, and the manager caches each
        /// loaded set.
        /// </summary>
        private static readonly ResourceManager _resourceManager = new ResourceManager("QuanoBex.QuanoBexResources", typeof(QuanoBexResources).Assembly);

        /// <summary>
        /// Manifest names join the root namespace, the Resources folder and the file name with
        /// dots, so "status_gray.png" is read as "QuanoBex.Resources.status_gray.png"; if no
        /// embedded file has that name, the stream is null.
        /// </summary>
        private static Stream Image(string fileName) => typeof(QuanoBexResources).Assembly.GetManifestResourceStream("QuanoBex.Resources." + fileName);

        /// <summary>
        /// Each access looks the text up again, so a change in the UI culture shows up on the next
        /// read; a key absent from every culture gives null rather than an exception.
        /// </summary>
        internal static string ActionLoadHeader => _resourceManager.GetString(nameof(ActionLoadHeader));
        internal static string ActionLoadDesc => _resourceManager.GetString(nameof(ActionLoadDesc));
        internal static string ActionNotInstalledHeader => _resourceManager.GetString(nameof(ActionNotInstalledHeader));
        internal static string ActionNotInstalledDesc => _resourceManager.GetString(nameof(ActionNotInstalledDesc));
        internal static string ActionStartingHeader => _resourceManager.GetString(nameof(ActionStartingHeader));
        internal static string ActionStartingDesc => _resourceManager.GetString(nameof(ActionStartingDesc));
        internal static string ActionStartingDescIIS => _resourceManager.GetString(nameof(ActionStartingDescIIS));
        internal static string ActionStoppingHeader => _resourceManager.GetString(nameof(ActionStoppingHeader));
        internal static string ActionStoppingDesc => _resourceManager.GetString(nameof(ActionStoppingDesc));
        internal static string ActionStoppingDescIIS => _resourceManager.GetString(nameof(ActionStoppingDescIIS));
        internal static string ActionStoppedHeader => _resourceManager.GetString(nameof(ActionStoppedHeader));
        internal static string ActionStoppedDesc => _resourceManager.GetString(nameof(ActionStoppedDesc));
        internal static string ActionStoppedBtnText => _resourceManager.GetString(nameof(ActionStoppedBtnText));
        internal static string ActionGoodHeader => _resourceManager.GetString(nameof(ActionGoodHeader));
        internal static string ActionGoodDesc => _resourceManager.GetString(nameof(ActionGoodDesc));
        internal static string ActionErorHeartbeatDesc => _resourceManager.GetString(nameof(ActionErorHeartbeatDesc));
        /// <summary>
        /// nameof yields only the member name, so the .resx entry must be named
        /// "AppGridView_AppHeader" in full, prefix included, with no class name in front.
        /// </summary>
        internal static string AppGridView_AppHeader => _resourceManager.GetString(nameof(AppGridView_AppHeader));
        internal static string AppGridView_UrlHeader => _resourceManager.GetString(nameof(AppGridView_UrlHeader));
        internal static string AppGridView_LastActivityHeader => _resourceManager.GetString(nameof(AppGridView_LastActivityHeader));
        /// <summary>
        /// The same rule applies to the menu texts: the entry names in the .resx must match these
        /// property names exactly.
        /// </summary>
        internal static string ContextMenu_ShowStatus => _resourceManager.GetString(nameof(ContextMenu_ShowStatus));
        internal static string ContextMenu_Separator => _resourceManager.GetString(nameof(ContextMenu_Separator));
        internal static string ContextMenu_Exit => _resourceManager.GetString(nameof(ContextMenu_Exit));
        internal static string Error_Caption => _resourceManager.GetString(nameof(Error_Caption));
        internal static string Error_StartService => _resourceManager.GetString(nameof(Error_StartService));
        internal static string Error_ServiceNotInstalled => _resourceManager.GetString(nameof(Error_ServiceNotInstalled));
        internal static string IISExpressStatus_NotInstalled => _resourceManager.GetString(nameof(IISExpressStatus_NotInstalled));
        internal static string IISExpressStatus_NotRunning => _resourceManager.GetString(nameof(IISExpressStatus_NotRunning));
        internal static string IISExpressStatus_EnvVariablesNotSet => _resourceManager.GetString(nameof(IISExpressStatus_EnvVariablesNotSet));
        internal static string IISExpressStatus_NoApplicationsDetected_Profiler => _resourceManager.GetString(nameof(IISExpressStatus_NoApplicationsDetected_Profiler));
        internal static string IISExpressStatus_Healthy => _resourceManager.GetString(nameof(IISExpressStatus_Healthy));
        internal static string IISFullStatus_NotRunning => _resourceManager.GetString(nameof(IISFullStatus_NotRunning));
        internal static string IISFullStatus_NoApplicationsDetected => _resourceManager.GetString(nameof(IISFullStatus_NoApplicationsDetected));
        internal static string IISFullStatus_Healthy => _resourceManager.GetString(nameof(IISFullStatus_Healthy));
        internal static string ServiceStatus_Running => _resourceManager.GetString(nameof(ServiceStatus_Running));
        internal static string ServiceStatus_Starting => _resourceManager.GetString(nameof(ServiceStatus_Starting));
        internal static string ServiceStatus_Stopping => _resourceManager.GetString(nameof(ServiceStatus_Stopping));
        internal static string ServiceStatus_Stopped => _resourceManager.GetString(nameof(ServiceStatus_Stopped));
        internal static string ServiceStatus_NotInstalled => _resourceManager.GetString(nameof(ServiceStatus_NotInstalled));
        internal static string TeamServerStatus_Connected => _resourceManager.GetString(nameof(TeamServerStatus_Connected));
        internal static string TeamServerStatus_Disconnected => _resourceManager.GetString(nameof(TeamServerStatus_Disconnected));
        /// <summary>
        /// The status form passes this text through BrandingHelper.Format before using it as the
        /// window title.
        /// </summary>
        internal static string ProductName => _resourceManager.GetString(nameof(ProductName));
        internal static string TrayIconText => _resourceManager.GetString(nameof(TrayIconText));

        /// <summary>
        /// Each call returns a new Bitmap that the caller owns and should dispose. The stream is
        /// not closed here, because GDI+ needs a stream-backed bitmap's stream to stay open while
        /// the bitmap is in use.
        /// </summary>
        internal static Bitmap status_gray => new Bitmap(Image("status_gray.png"));
        internal static Bitmap status_green => new Bitmap(Image("status_green.png"));
        internal static Bitmap status_red => new Bitmap(Image("status_red.png"));
        internal static Bitmap status_yellow => new Bitmap(Image("status_yellow.png"));
        internal static Bitmap telrario_sensor_30 => new Bitmap(Image("telrario_sensor_30.png"));
        internal static Bitmap telrario_sensor_invis_30 => new Bitmap(Image("telrario_sensor_invis_30.png"));
        /// <summary>
        /// The status form takes its window icon from this property, so it gets its own Icon
        /// instance, separate from any other caller.
        /// </summary>
        internal static Icon telrario_sensor => new Icon(Image("telrario_sensor.ico"));
        internal static Icon telrario_sensor_healthy => new Icon(Image("telrario_sensor_healthy.ico"));
        internal static Icon telrario_sensor_no_apps => new Icon(Image("telrario_sensor_no_apps.ico"));
        internal static Icon telrario_sensor_no_service_gray => new Icon(Image("telrario_sensor_no_service_gray.ico"));
        internal static Icon telrario_sensor_error => new Icon(Image("telrario_sensor_error.ico"));
    }
}
