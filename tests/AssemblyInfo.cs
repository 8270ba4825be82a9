using Xunit;

// The stand-in engine keeps one scene and one clock per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
