using Xunit;

// The tests share the registry, the message pump and the log files: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
