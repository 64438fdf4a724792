using Xunit;

// The tests share one isolated store (and the app tests one phone host), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
