// The engine stand-in keeps one world (objects, time, scenes): tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
