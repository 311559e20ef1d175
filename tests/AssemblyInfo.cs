// The game keeps its state in statics: its tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
