/*
 * Two IntMetricCounter subclasses, nested in a static class, report cache hits and misses under
 * fixed metric names.
 */
namespace Telrario.Common.Telemetry.Data.Counters.Implementations
{
    public static class SemanticSqlInjectionCache
    {
        public class Hits : IntMetricCounter
        {
            public override string Name { get; } = "Protect.SemanticSqlInjection.Cache.Hits";
        }

        public class Misses : IntMetricCounter
        {
            public override string Name { get; } = "Protect.SemanticSqlInjection.Cache.Misses";
        }
    }
}
