// The engine is static: every test runs in one process, one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
