using System.Globalization;
using System.Linq;
using CoilWoundDiagrams;
using Xunit;
using static CoilWoundDiagrams.Tests.HostData;

namespace CoilWoundDiagrams.Tests
{
    public class StreamListAndRefreshTests
    {
        public StreamListAndRefreshTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void StreamListsHoldEachSideTopBundleFirst()
        {
            var app = ThreeBundles();
            var input = new CoilWoundDiagramViewModel(app);
            var results = new CoilWoundDiagramResultsViewModel(app);

            foreach (var lists in new[] { (input.GetShellSideStreams(), input.GetTubeSideStreams()),
                                          (results.GetShellSideStreams(), results.GetTubeSideStreams()) })
            {
                // Each list joins one side of every bundle in BundleList order, index 0 first: Out
                // 1 from bundle 1, In 4 from bundle 2, then In 1 and Out 4 from bundle 3.
                Assert.Equal(new[] { "Out 1", "In 4", "In 1", "Out 4" }, Entries(lists.Item1));
                Assert.Equal(new[] { "In 2", "Out 2", "In 3", "Out 3" }, Entries(lists.Item2));
            }

            // Zero streams in both the inputs and the results should leave every list empty.
            app.SetScalar("Exch_NumStreams", "0");
            app.SetResultScalar("Exch_NumStreams", "0");
            app.RaiseDataChecked();
            app.RaiseRunFinished();

            Assert.Empty(input.GetShellSideStreams());
            Assert.Empty(input.GetTubeSideStreams());
            Assert.Empty(results.GetShellSideStreams());
            Assert.Empty(results.GetTubeSideStreams());
        }

        [Fact]
        public void RefreshViewModelReloadsInputsAndResults()
        {
            var app = ThreeBundles();
            var input = new CoilWoundDiagramViewModel(app);
            var results = new CoilWoundDiagramResultsViewModel(app);
            Exchanger inputBefore = input.MyExchanger;
            Exchanger resultsBefore = results.MyExchanger;

            app.SetArray("ShellDiameterInt", "m", 1, "2", "3", "4");
            app.SetResultArray("BundleHeight", "m", 1, "9", "11", "7");
            // RefreshViewModel reloads straight from the host with no event, giving each view
            // model a new exchanger object.
            input.RefreshViewModel();
            results.RefreshViewModel();

            Assert.NotSame(inputBefore, input.MyExchanger);
            Assert.Equal("4 m", input.MyExchanger.bundleThree.shellDiameterStr);
            Assert.NotSame(resultsBefore, results.MyExchanger);
            // Heights come from the result array BundleHeight set just above, in metres with
            // factor 1.
            Assert.Equal(new[] { 9.0, 11.0, 7.0 }, results.MyExchanger.BundleList.Select(b => b.BundleHeight));
        }
    }
}
