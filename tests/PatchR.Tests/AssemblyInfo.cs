using Xunit;

// The installer keeps its settings and logger in static fields and the tests start device stand-ins on ports:
// run one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
