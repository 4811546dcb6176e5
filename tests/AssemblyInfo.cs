using Xunit;

// The rule tests share the plug-in's static state; they run one at a time in this collection,
// beside the runner tests, which each start their own process.
[CollectionDefinition("Static state", DisableParallelization = true)]
public sealed class StaticStateCollection
{
}
