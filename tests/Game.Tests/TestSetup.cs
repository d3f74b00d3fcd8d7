// The engine stand-in is one global world: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
