using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The game the tests start is static: one test at a time, the diagnostics tests first (dgp_perf before it ever ran).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("DemigodPanel.Tests.DiagnosticsFirst", "DemigodPanel.Tests")]

namespace DemigodPanel.Tests
{
    public sealed class DiagnosticsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
            => new DefaultTestCollectionOrderer().OrderTestCollections(testCollections)
                .OrderBy(c => !c.DisplayName.EndsWith("." + nameof(DiagnosticsJobTests)));
    }
}
