namespace Telrario.Common.Telemetry.Data.Counters
{
    /// <summary>
    /// The outcome of reading a counter: a value, or a failure when the counter has none to report.
    /// </summary>
    public class MetricResult
    {
        private static readonly MetricResult FailureResult = new MetricResult(false, 0);

        public bool IsSuccess { get; }

        public decimal Value { get; }

        private MetricResult(bool isSuccess, decimal value)
        {
            IsSuccess = isSuccess;
            Value = value;
        }

        public static MetricResult Success(double value) => new MetricResult(true, (decimal)value);

        public static MetricResult Failure() => FailureResult;
    }
}
