using Xunit;

// The tests share process-wide state (NLog's configuration, environment variables, the registry,
// named pipes and ports), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
