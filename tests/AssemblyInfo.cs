// The engine stand-in's state is static: one scene at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
