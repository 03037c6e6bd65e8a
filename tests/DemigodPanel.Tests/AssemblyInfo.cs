using Xunit;

// The game the tests start is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
