/*
 * One settable boolean per kind of context an implementer may include.
 */
namespace NLog
{
    internal interface IIncludeContext
    {
        bool IncludeMdc { get; set; }

        bool IncludeNdc { get; set; }

        bool IncludeAllProperties { get; set; }

        bool IncludeMdlc { get; set; }

        bool IncludeNdlc { get; set; }
    }
}
