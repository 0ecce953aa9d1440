using Xunit;

// The undo manager is a singleton and some counters are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
