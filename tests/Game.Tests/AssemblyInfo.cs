using Xunit;

// The tests drive one in-process player (the engine's state is global): one test class at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
