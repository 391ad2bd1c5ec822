/*
 * Lists what an action button acts on, with None as the zero default.
 */
namespace QuanoBex.FormControls
{
    internal enum ActionButtonTarget
    {
        None,
        StartAgentService,
        ViewResults,
        DownloadAgent
    }
}
