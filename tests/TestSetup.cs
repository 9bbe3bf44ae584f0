using Xunit;

// The framework keeps its registries in static state (PublicInterface, Caches, ExtenderManager),
// so test classes must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
