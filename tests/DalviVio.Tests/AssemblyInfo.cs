using Xunit;

// The program's databases and its pad server port are shared: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
