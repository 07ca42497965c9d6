using Xunit;

// The engine stand-in's frame loop and scene are process-wide, as the engine's are: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
