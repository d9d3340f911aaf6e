/*
 * Runs the results view model over the same three-bundle host data, read from the result arrays
 * that ThreeBundles sets beside the inputs. The tests check that push-pull and pull-push streams
 * land as they do in the input view. They also check that RunFinished and UnitUpdated rebuild the
 * exchanger, and that too many bundles empty it.
 */
using System.Globalization;
using CoilWoundDiagrams;
using Xunit;
using static CoilWoundDiagrams.Tests.HostData;

namespace CoilWoundDiagrams.Tests
{
    public class ResultsViewModelTests
    {
        public ResultsViewModelTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void PlacesPushPullAndPullPushStreamsFromTheResults()
        {
            // Strm_FlowDirection and StrSpec_Side hold the same values as the inputs, so the
            // placements match the input test.
            Exchanger ex = new CoilWoundDiagramResultsViewModel(ThreeBundles()).MyExchanger;

            Assert.Equal(new[] { "Out 1" }, Entries(ex.BundleList[0].ShellSideStreams));
            Assert.Equal(new[] { "In 4" }, Entries(ex.BundleList[1].ShellSideStreams));
            Assert.Equal(new[] { "In 1", "Out 4" }, Entries(ex.BundleList[2].ShellSideStreams));
            Assert.Equal(new[] { "In 2" }, Entries(ex.BundleList[0].TubeSideStreams));
            Assert.Equal(new[] { "Out 2", "In 3", "Out 3" }, Entries(ex.BundleList[1].TubeSideStreams));
            Assert.Equal(2.8, ex.bundleTwo.BundleDiameter);
            Assert.Equal("12 m", ex.bundleTwo.bundleHeightStr);
        }

        [Fact]
        public void ReloadsOnRunFinished()
        {
            var app = ThreeBundles();
            var vm = new CoilWoundDiagramResultsViewModel(app);
            Exchanger before = vm.MyExchanger;

            // Stream 1 turns from 2 to 1, so it now enters the top bundle at index 0 and leaves
            // the bottom one at index 2, beside stream 4's Out.
            app.SetResultArray("Strm_FlowDirection", "", 1, "1", "1", "2", "1");
            app.RaiseRunFinished();

            Assert.NotSame(before, vm.MyExchanger);
            Assert.Equal(new[] { "In 1" }, Entries(vm.MyExchanger.BundleList[0].ShellSideStreams));
            Assert.Equal(new[] { "Out 1", "Out 4" }, Entries(vm.MyExchanger.BundleList[2].ShellSideStreams));
        }

        [Fact]
        public void ReloadsLabelsInTheNewUnitOnUnitUpdated()
        {
            var app = ThreeBundles();
            var vm = new CoilWoundDiagramResultsViewModel(app);

            SetSizes(app.SetResultArray, "BundleDiameter", "BundleHeight", "mm", 1000);
            app.RaiseUnitUpdated(2);

            Assert.Equal("2800 mm", vm.MyExchanger.bundleTwo.bundleDiameterStr);
            Assert.Equal(2.8, vm.MyExchanger.bundleTwo.BundleDiameter);
        }

        [Fact]
        public void EmptiesTheExchangerPastTheBundleLimit()
        {
            var app = ThreeBundles();
            var vm = new CoilWoundDiagramResultsViewModel(app);

            // Only the input scalar changes here, yet the results view model is expected to empty
            // on RunFinished.
            app.SetScalar("MCHE_NumShells", "4");
            app.RaiseRunFinished();

            Assert.Equal(0, vm.MyExchanger.NumberOfBundles);
            Assert.All(vm.MyExchanger.BundleList, b => Assert.Empty(b.ShellSideStreams));
        }
    }
}
