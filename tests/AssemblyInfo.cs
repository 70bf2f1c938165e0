// The engine stand-in is one process-wide world, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class TestSession
    {
        /// <summary>The tests keep their PlayerPrefs and files apart from the host's, in a folder of this run.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void KeepDataApart() => System.Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH",
            System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mirarix-tests-" + System.Environment.ProcessId));
    }
}
