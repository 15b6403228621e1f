using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world, so tests run one at a time, each on a fresh world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : System.IDisposable
{
    protected EngineTest()
    {
        Host.Reset();
    }

    // The engine logs an exception thrown in a message, coroutine or callback instead of throwing it.
    public virtual void Dispose()
    {
        Assert.DoesNotContain(Host.Logs, log => log.type == LogType.Exception);
    }
}
