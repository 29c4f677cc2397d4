using Xunit;

// The servers listen on fixed ports and the forms share one display: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
