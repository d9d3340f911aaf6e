using System.Collections.Generic;
using System.Globalization;
using CoilWoundDiagrams;
using Xunit;
using static CoilWoundDiagrams.Tests.HostData;

namespace CoilWoundDiagrams.Tests
{
    public class InputViewModelTests
    {
        public InputViewModelTests()
        {
            // xUnit runs the constructor before every test, so labels use a dot as the decimal
            // separator, as in "2.5 m", whatever the machine's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void PlacesStreamsOnTheirBundlesWithSizesAndLabels()
        {
            var vm = new CoilWoundDiagramViewModel(ThreeBundles());
            Exchanger ex = vm.MyExchanger;

            Assert.Equal(3, ex.NumberOfBundles);
            Assert.Equal(4, ex.NumberOfStreams);
            // Pass flow enters the bottom-most bundle it occupies and leaves the top-most;
            // stream flow the other way; one bundle gets both.
            Assert.Equal(new[] { "Out 1" }, Entries(ex.BundleList[0].ShellSideStreams));
            // Stream 4 uses stream flow over bundles 2 and 3, so it enters index 1 and leaves
            // index 2. Stream 1 uses pass flow over all three, so it enters index 2 and leaves
            // index 0. Within a side, entries follow stream number.
            Assert.Equal(new[] { "In 4" }, Entries(ex.BundleList[1].ShellSideStreams));
            Assert.Equal(new[] { "In 1", "Out 4" }, Entries(ex.BundleList[2].ShellSideStreams));
            Assert.Equal(new[] { "In 2" }, Entries(ex.BundleList[0].TubeSideStreams));
            // Stream 3 occupies only bundle 2, so its In and Out both land at index 1, after
            // stream 2's Out.
            Assert.Equal(new[] { "Out 2", "In 3", "Out 3" }, Entries(ex.BundleList[1].TubeSideStreams));
            Assert.Empty(ex.BundleList[2].TubeSideStreams);

            Assert.Equal(3.0, ex.bundleTwo.ShellDiameter);
            Assert.Equal(2.6, ex.bundleThree.BundleDiameter);
            Assert.Equal(10.0, ex.bundleOne.BundleHeight);
            Assert.Equal(0.4, ex.bundleThree.MandrelDiameter);
            Assert.Equal("2.5 m", ex.bundleOne.shellDiameterStr);
            Assert.Equal("2.8 m", ex.bundleTwo.bundleDiameterStr);
            Assert.Equal("8 m", ex.bundleThree.bundleHeightStr);
        }

        [Fact]
        public void ReloadsOnDataCheckedAsANewExchanger()
        {
            var app = ThreeBundles();
            var vm = new CoilWoundDiagramViewModel(app);
            Exchanger before = vm.MyExchanger;
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            app.SetArray("ShellDiameterInt", "m", 1, "2", "3", "4");
            app.RaiseDataChecked();

            Assert.NotSame(before, vm.MyExchanger);
            // A single change event with a null name, which WPF bindings read as every property
            // having changed.
            Assert.Equal(new string[] { null }, changed);
            Assert.Equal(4.0, vm.MyExchanger.bundleThree.ShellDiameter);
            Assert.Equal("4 m", vm.MyExchanger.bundleThree.shellDiameterStr);
        }

        [Fact]
        public void ReloadsLabelsInTheNewUnitOnUnitUpdated()
        {
            var app = ThreeBundles();
            var vm = new CoilWoundDiagramViewModel(app);

            SetSizes(app.SetArray, "BundleOD", "BundleHeightEst", "mm", 1000);
            app.RaiseUnitUpdated(2);

            Exchanger ex = vm.MyExchanger;
            // The SI values are unchanged and only the unit and factor differ, so the labels move
            // to millimetres while ShellDiameter stays 2.5.
            Assert.Equal("2500 mm", ex.bundleOne.shellDiameterStr);
            Assert.Equal("2600 mm", ex.bundleThree.bundleDiameterStr);
            Assert.Equal("12000 mm", ex.bundleTwo.bundleHeightStr);
            Assert.Equal(2.5, ex.bundleOne.ShellDiameter);
        }

        [Theory]
        [InlineData("Exch_NumStreams", "21")]
        [InlineData("MCHE_NumShells", "4")]
        public void EmptiesTheExchangerPastTheLimits(string name, string value)
        {
            var app = ThreeBundles();
            var vm = new CoilWoundDiagramViewModel(app);

            // 21 streams or 4 shells; ThreeBundles itself, with 4 streams and 3 shells, loads
            // normally.
            app.SetScalar(name, value);
            app.RaiseDataChecked();

            Exchanger ex = vm.MyExchanger;
            Assert.Equal(0, ex.NumberOfBundles);
            Assert.Equal(0, ex.NumberOfStreams);
            Assert.All(ex.BundleList, b =>
            {
                Assert.Empty(b.ShellSideStreams);
                Assert.Empty(b.TubeSideStreams);
                Assert.Equal(0.0, b.ShellDiameter);
                Assert.Equal("", b.bundleHeightStr);
            });
        }

        [Fact]
        public void AnEmptyFlowDirectionPlacesNoEntryForThatStreamOnly()
        {
            var app = ThreeBundles();
            // Stream 3's flow direction is blank, so it should get no entry, while streams 1, 2
            // and 4 still place as in the full data.
            app.SetArray("StrSpec_FlowDirection", "", 1, "2", "1", "", "1");

            Exchanger ex = new CoilWoundDiagramViewModel(app).MyExchanger;

            Assert.Equal(new[] { "Out 2" }, Entries(ex.BundleList[1].TubeSideStreams));
            Assert.Equal(new[] { "In 1", "Out 4" }, Entries(ex.BundleList[2].ShellSideStreams));
        }

        [Fact]
        public void AfterDisposeDataCheckedChangesNothing()
        {
            var app = ThreeBundles();
            var vm = new CoilWoundDiagramViewModel(app);
            Exchanger before = vm.MyExchanger;

            vm.Dispose();
            // Dispose is expected to unhook the DataChecked handler: the shell count drops to 1,
            // but the old exchanger stays in place with three bundles.
            app.SetScalar("MCHE_NumShells", "1");
            app.RaiseDataChecked();

            Assert.Same(before, vm.MyExchanger);
            Assert.Equal(3, before.NumberOfBundles);
        }
    }
}
