using Xunit;

// The engine, the Photon stand-in server and the scenes are process-wide, as in Unity: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
