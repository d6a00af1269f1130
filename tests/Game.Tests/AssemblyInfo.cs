using Xunit;

// The in-process tests share the engine stand-in's one world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
