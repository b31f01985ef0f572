using UnityEngine;
using Xunit;

// The engine stand-in is one static world: the tests run one at a time, each from nothing.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest
{
    /// <summary>
    /// Each test begins with a reset engine and no PlayerPrefs, so no save carries over between
    /// tests.
    /// </summary>
    protected EngineTest()
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
    }
}
