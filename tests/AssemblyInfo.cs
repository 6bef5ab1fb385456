using Xunit;

// The Unity stand-in has one player loop and one scene: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
