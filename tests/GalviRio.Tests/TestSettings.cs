// The test classes run one after another: run side by side, Mono now and then loads GalviRio's
// types wrongly in one thread ("Method has zero rva") and every test of the run fails.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
