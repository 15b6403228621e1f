using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world, so tests run one at a time, each on a fresh world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest
{
    protected EngineTest()
    {
        Host.Reset();
    }
}
