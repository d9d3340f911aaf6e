using System.Collections.Generic;

namespace CoilWoundDiagrams
{
    /// <summary>
    /// A coil-wound exchanger of up to three stacked bundles. BundleList holds bundleOne,
    /// bundleTwo and bundleThree in that order, so index 0 is the top bundle.
    /// </summary>
    public class Exchanger
    {
        public int NumberOfBundles { get; set; }
        public int NumberOfStreams { get; set; }
        public Bundle bundleOne;
        public Bundle bundleTwo;
        public Bundle bundleThree;
        public List<Bundle> BundleList { get; private set; }

        /// <summary>
        /// Three empty bundles, counted as three, with no streams: the default diagram layout.
        /// </summary>
        public Exchanger()
        {
            SetBundles(new Bundle(), new Bundle(), new Bundle());
            NumberOfBundles = 3;
        }

        /// <summary>
        /// A copy with its own bundles and stream lists, so a view model can publish each load as
        /// a new object.
        /// </summary>
        public Exchanger(Exchanger other)
        {
            SetBundles(new Bundle(other.bundleOne), new Bundle(other.bundleTwo), new Bundle(other.bundleThree));
            NumberOfBundles = other.NumberOfBundles;
            NumberOfStreams = other.NumberOfStreams;
        }

        /// <summary>
        /// Empties the exchanger. The three bundles stay in BundleList, since callers index them
        /// right after.
        /// </summary>
        public void ClearBundles()
        {
            NumberOfBundles = 0;
            NumberOfStreams = 0;
            foreach (Bundle bundle in BundleList)
            {
                bundle.Clear();
            }
        }

        private void SetBundles(Bundle one, Bundle two, Bundle three)
        {
            bundleOne = one;
            bundleTwo = two;
            bundleThree = three;
            BundleList = new List<Bundle> { one, two, three };
        }
    }

    /// <summary>
    /// One bundle with its shell and mandrel: sizes in SI, labels in display units, and the
    /// streams entering and leaving it.
    /// </summary>
    public class Bundle
    {
        public double ShellDiameter { get; set; }
        public double BundleDiameter { get; set; }
        public double BundleHeight { get; set; }
        public double MandrelDiameter { get; set; }
        // The labels start empty rather than null: the exchanger control measures them.
        public string shellDiameterStr = "";
        public string bundleDiameterStr = "";
        public string bundleHeightStr = "";
        public List<Stream> ShellSideStreams { get; private set; }
        public List<Stream> TubeSideStreams { get; private set; }

        public Bundle()
        {
            ShellSideStreams = new List<Stream>();
            TubeSideStreams = new List<Stream>();
        }

        public Bundle(Bundle other)
        {
            ShellDiameter = other.ShellDiameter;
            BundleDiameter = other.BundleDiameter;
            BundleHeight = other.BundleHeight;
            MandrelDiameter = other.MandrelDiameter;
            shellDiameterStr = other.shellDiameterStr;
            bundleDiameterStr = other.bundleDiameterStr;
            bundleHeightStr = other.bundleHeightStr;
            ShellSideStreams = other.ShellSideStreams.ConvertAll(s => new Stream(s));
            TubeSideStreams = other.TubeSideStreams.ConvertAll(s => new Stream(s));
        }

        internal void Clear()
        {
            ShellDiameter = 0;
            BundleDiameter = 0;
            BundleHeight = 0;
            MandrelDiameter = 0;
            shellDiameterStr = "";
            bundleDiameterStr = "";
            bundleHeightStr = "";
            ShellSideStreams.Clear();
            TubeSideStreams.Clear();
        }
    }
}
