// The tests start local servers and devices with short time-outs: run them one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
