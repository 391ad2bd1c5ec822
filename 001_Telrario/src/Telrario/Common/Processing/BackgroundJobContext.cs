namespace Telrario.Common.Processing
{
    public class BackgroundJobContext
    {
        /// <summary>
        /// Suppresses further execution by the background job when called.
        /// Requires direct access to the BackgroundJobContext in the job being ran.
        /// </summary>
        public void SuppressFurtherExecution()
        {
            // The flag can only be set, never cleared, so once suppressed the context stays
            // suppressed.
            IsFurtherExecutionSuppressed = true;
        }

        /// <summary>
        /// Indicates if processing has been suppressed by the background job.
        /// </summary>
        public bool IsFurtherExecutionSuppressed { get; private set; }
    }
}
