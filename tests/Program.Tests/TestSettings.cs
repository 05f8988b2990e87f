using Xunit;

// The view-model tree keeps static caches that are not built for parallel use: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
