// The test classes run one after another: run side by side, Mono now and then fails the whole
// run while it loads the WPF programs' types in several threads at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
