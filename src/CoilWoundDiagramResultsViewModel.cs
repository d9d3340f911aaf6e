/*
 * Builds a view model of an exchanger's bundles and streams from result data read through an
 * IATVApp, and raises PropertyChanged so bound views redraw. The constructor, every RunFinished or
 * UnitUpdated event and RefreshViewModel all follow the same path. CheckStreamsAndBundles gates
 * the read. GetStreamData then places each stream's inlet and outlet on bundles from occupancy and
 * flow direction, and GetBundleData fills per-bundle dimensions and display strings. The Exchanger
 * field is the state all of these write, and it is published only by assigning MyExchanger, which
 * swaps in a new Exchanger built from it. Dispose detaches the event handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.IO;
using ATVInterfacesVB;
using System.Windows;

namespace CoilWoundDiagrams
{
    /// <summary>
    /// Holds the app handle and one Exchanger that every refresh rewrites. The constructor
    /// subscribes to app events, so instances must be disposed to detach them.
    /// </summary>
    public class CoilWoundDiagramResultsViewModel : INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Host that supplies scalar and array results and raises the refresh events; Dispose sets
		/// it to null, and all the read methods go through it.
		/// </summary>
		private ATVInterfacesVB.IATVApp app;
        /// <summary>
        /// Working model written by the Get methods. It is a public field and also the backing
        /// store of MyExchanger, so assigning it directly raises no PropertyChanged.
        /// </summary>
        public Exchanger Exchanger = new Exchanger();

		/// <summary>
		/// Reads the current results before subscribing, so a view bound at creation already has
		/// data. The MyExchanger assignment runs whether or not the check passed, so bindings are
		/// notified at least once.
		/// </summary>
		public CoilWoundDiagramResultsViewModel(ATVInterfacesVB.IATVApp papp)
		{
			app = papp;
            // When the check fails it has already cleared and republished the exchanger, so the
            // reads are skipped.
            if (CheckStreamsAndBundles())
            {
                GetStreamData();
                GetBundleData();

            }
            // Assigning through the property swaps in a new Exchanger built from the filled one
            // and raises PropertyChanged with a null name, which WPF bindings treat as every
            // property changed.
            MyExchanger = new Exchanger(Exchanger);
            // Both events lead to the same full refresh; Dispose removes both handlers.
            app.RunFinished += app_RunFinished;
            app.UnitUpdated += new ATVInterfacesVB.IATVApp.UnitUpdatedEventHandler(app_UnitUpdated);


            
		}

        /// <summary>
        /// Full refresh in the same order as the constructor, but it notifies only when the check
        /// passes; on failure CheckStreamsAndBundles has already published a cleared exchanger.
        /// </summary>
        void app_RunFinished()
        {
            if (CheckStreamsAndBundles())
            {
                GetStreamData();
                GetBundleData();
                MyExchanger = new Exchanger(Exchanger);              
            }

        }

        /// <summary>
        /// unitCode is not used; any unit update re-reads all results.
        /// </summary>
        void app_UnitUpdated(short unitCode)
        {
            app_RunFinished();

        }

        /// <summary>
        /// Reads per-bundle geometry for one, two or three bundles; for zero or any other count no
        /// branch runs and nothing is read. Each quantity is read twice from the same 1-based
        /// result array. get_szValuesPureSI feeds the numeric property, and get_szValues feeds the
        /// display text, which gets the array's Uom appended.
        /// </summary>
        private void GetBundleData()
        {
            // Set again from the same result scalar GetStreamData used; Convert.ToInt32 throws
            // FormatException on text that is not an integer.
            Exchanger.NumberOfBundles = Convert.ToInt32(app.GetResultScalar("MCHE_NumShells", 0).szValue);
            if(Exchanger.NumberOfBundles == 0)
            {
                return;
            }
            // The three branches differ only in how many array slots they read and which bundles
            // they write.
            if (Exchanger.NumberOfBundles == 3)
            {
                // The same locals are reused for every quantity, so each check below sees whatever
                // the preceding parse left in them.
                double val1 = 0, val2 = 0, val3 = 0;
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("ShellDiameterInt", false).get_szValuesPureSI(1), ref val1);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("ShellDiameterInt", false).get_szValuesPureSI(2), ref val2);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("ShellDiameterInt", false).get_szValuesPureSI(3), ref val3);
                Exchanger.bundleOne.ShellDiameter = val1;
                Exchanger.bundleTwo.ShellDiameter = val2;
                Exchanger.bundleThree.ShellDiameter = val3;

                // Display values now overwrite the SI numbers in the locals; the SI numbers have
                // already been copied into the bundles above.
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("ShellDiameterInt", false).get_szValues(1), ref val1);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("ShellDiameterInt", false).get_szValues(2), ref val2);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("ShellDiameterInt", false).get_szValues(3), ref val3);
                // Only a positive value gets a string, and this method writes no text otherwise,
                // so the bundle keeps whatever it held. Example: 1.234 becomes "1.23 " followed by
                // the unit text, and 2.5 becomes "2.5 ".
                if (val1 > 0)
                {
                    Exchanger.bundleOne.shellDiameterStr = String.Format("{0:0.##} ", val1) + app.GetResultArray("ShellDiameterInt", false).Uom;
                }
                if (val2 > 0)
                {
                    Exchanger.bundleTwo.shellDiameterStr = String.Format("{0:0.##} ", val2) + app.GetResultArray("ShellDiameterInt", false).Uom;
                }
                if (val3 > 0)
                {
                    Exchanger.bundleThree.shellDiameterStr = String.Format("{0:0.##} ", val3) + app.GetResultArray("ShellDiameterInt", false).Uom;
                }

                // Same SI-then-display pattern, for bundle diameter.
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleDiameter", false).get_szValuesPureSI(1), ref val1);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleDiameter", false).get_szValuesPureSI(2), ref val2);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleDiameter", false).get_szValuesPureSI(3), ref val3);
                Exchanger.bundleOne.BundleDiameter = val1;
                Exchanger.bundleTwo.BundleDiameter = val2;
                Exchanger.bundleThree.BundleDiameter = val3;

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleDiameter", false).get_szValues(1), ref val1);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleDiameter", false).get_szValues(2), ref val2);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleDiameter", false).get_szValues(3), ref val3);
                if (val1 > 0)
                {
                    Exchanger.bundleOne.bundleDiameterStr = String.Format("{0:0.##} ", val1) + app.GetResultArray("BundleDiameter", false).Uom;
                }
                if (val2 > 0)
                {
                    Exchanger.bundleTwo.bundleDiameterStr = String.Format("{0:0.##} ", val2) + app.GetResultArray("BundleDiameter", false).Uom;
                }
                if (val3 > 0)
                {
                    Exchanger.bundleThree.bundleDiameterStr = String.Format("{0:0.##} ", val3) + app.GetResultArray("BundleDiameter", false).Uom;
                }

                // Same SI-then-display pattern, for bundle height.
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleHeight", false).get_szValuesPureSI(1), ref val1);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleHeight", false).get_szValuesPureSI(2), ref val2);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleHeight", false).get_szValuesPureSI(3), ref val3);
                Exchanger.bundleOne.BundleHeight = val1;
                Exchanger.bundleTwo.BundleHeight = val2;
                Exchanger.bundleThree.BundleHeight = val3;

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleHeight", false).get_szValues(1), ref val1);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleHeight", false).get_szValues(2), ref val2);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleHeight", false).get_szValues(3), ref val3);
                if (val1 > 0)
                {
                    Exchanger.bundleOne.bundleHeightStr = String.Format("{0:0.##} ", val1) + app.GetResultArray("BundleHeight", false).Uom;
                }
                if (val2 > 0)
                {
                    Exchanger.bundleTwo.bundleHeightStr = String.Format("{0:0.##} ", val2) + app.GetResultArray("BundleHeight", false).Uom;
                }
                if (val3 > 0)
                {
                    Exchanger.bundleThree.bundleHeightStr = String.Format("{0:0.##} ", val3) + app.GetResultArray("BundleHeight", false).Uom;
                }

                // Mandrel diameter is stored only as the SI number; no display string is built for
                // it.
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("MandrelOD", false).get_szValuesPureSI(1), ref val1);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("MandrelOD", false).get_szValuesPureSI(2), ref val2);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("MandrelOD", false).get_szValuesPureSI(3), ref val3);
                Exchanger.bundleOne.MandrelDiameter = val1;
                Exchanger.bundleTwo.MandrelDiameter = val2;
                Exchanger.bundleThree.MandrelDiameter = val3;



            }
            else if (Exchanger.NumberOfBundles == 2)
            {
                // Two-bundle case: reads slots 1 and 2 only, and bundleThree is not written.
                double val1 = 0, val2 = 0;
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("ShellDiameterInt", false).get_szValuesPureSI(1), ref val1);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("ShellDiameterInt", false).get_szValuesPureSI(2), ref val2);
                Exchanger.bundleOne.ShellDiameter = val1;
                Exchanger.bundleTwo.ShellDiameter = val2;

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("ShellDiameterInt", false).get_szValues(1), ref val1);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("ShellDiameterInt", false).get_szValues(2), ref val2);
                if (val1 > 0)
                {
                    Exchanger.bundleOne.shellDiameterStr = String.Format("{0:0.##} ", val1) + app.GetResultArray("ShellDiameterInt", false).Uom;
                }
                if (val2 > 0)
                {
                    Exchanger.bundleTwo.shellDiameterStr = String.Format("{0:0.##} ", val2) + app.GetResultArray("ShellDiameterInt", false).Uom;
                }

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleDiameter", false).get_szValuesPureSI(1), ref val1);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleDiameter", false).get_szValuesPureSI(2), ref val2);
                Exchanger.bundleOne.BundleDiameter = val1;
                Exchanger.bundleTwo.BundleDiameter = val2;

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleDiameter", false).get_szValues(1), ref val1);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleDiameter", false).get_szValues(2), ref val2);
                if (val1 > 0)
                {
                    Exchanger.bundleOne.bundleDiameterStr = String.Format("{0:0.##} ", val1) + app.GetResultArray("BundleDiameter", false).Uom;
                }
                if (val2 > 0)
                {
                    Exchanger.bundleTwo.bundleDiameterStr = String.Format("{0:0.##} ", val2) + app.GetResultArray("BundleDiameter", false).Uom;
                }

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleHeight", false).get_szValuesPureSI(1), ref val1);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleHeight", false).get_szValuesPureSI(2), ref val2);
                Exchanger.bundleOne.BundleHeight = val1;
                Exchanger.bundleTwo.BundleHeight = val2;

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleHeight", false).get_szValues(1), ref val1);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleHeight", false).get_szValues(2), ref val2);
                if (val1 > 0)
                {
                    Exchanger.bundleOne.bundleHeightStr = String.Format("{0:0.##} ", val1) + app.GetResultArray("BundleHeight", false).Uom;
                }
                if (val2 > 0)
                {
                    Exchanger.bundleTwo.bundleHeightStr = String.Format("{0:0.##} ", val2) + app.GetResultArray("BundleHeight", false).Uom;
                }

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("MandrelOD", false).get_szValuesPureSI(1), ref val1);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("MandrelOD", false).get_szValuesPureSI(2), ref val2);
                Exchanger.bundleOne.MandrelDiameter = val1;
                Exchanger.bundleTwo.MandrelDiameter = val2;
            }
            else if (Exchanger.NumberOfBundles == 1)
            {
                // One-bundle case: reads slot 1 into bundleOne only.
                double val1 = 0;
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("ShellDiameterInt", false).get_szValuesPureSI(1), ref val1);
                Exchanger.bundleOne.ShellDiameter = val1;

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("ShellDiameterInt", false).get_szValues(1), ref val1);
                if (val1 > 0)
                {
                    Exchanger.bundleOne.shellDiameterStr = String.Format("{0:0.##} ", val1) + app.GetResultArray("ShellDiameterInt", false).Uom;
                }

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleDiameter", false).get_szValuesPureSI(1), ref val1);
                Exchanger.bundleOne.BundleDiameter = val1;

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleDiameter", false).get_szValues(1), ref val1);
                if (val1 > 0)
                {
                    Exchanger.bundleOne.bundleDiameterStr = String.Format("{0:0.##} ", val1) + app.GetResultArray("BundleDiameter", false).Uom;
                }

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleHeight", false).get_szValuesPureSI(1), ref val1);
                Exchanger.bundleOne.BundleHeight = val1;

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("BundleHeight", false).get_szValues(1), ref val1);
                if (val1 > 0)
                {
                    Exchanger.bundleOne.bundleHeightStr = String.Format("{0:0.##} ", val1) + app.GetResultArray("BundleHeight", false).Uom;
                }

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetResultArray("MandrelOD", false).get_szValuesPureSI(1), ref val1);
                Exchanger.bundleOne.MandrelDiameter = val1;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; a null name, as MyExchanger
        /// passes, signals that every property changed.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Only the setter notifies, so changes made through the Exchanger field alone reach
        /// bindings at the next assignment here.
        /// </summary>
        public Exchanger MyExchanger
        {
            get
            {
                return Exchanger;
            }
            set
            {
                Exchanger = value;
                NotifyPropertyChanged(null);
            }
        }

		

		/// <summary>
		/// Places streams: each stream gets an In entry on the bundle where it starts and an Out
		/// entry on the bundle where it ends, in its shell-side or tube-side list.
		/// </summary>
		private void GetStreamData()
		{
            // Runs before any stream is added below; the loop only adds entries, never removes
            // them.
            Exchanger.ClearBundles();
            Exchanger.NumberOfStreams = Convert.ToInt32(app.GetResultScalar("Exch_NumStreams", 0).szValue);
            Exchanger.NumberOfBundles = Convert.ToInt32(app.GetResultScalar("MCHE_NumShells", 0).szValue);
			// With a zero or negative stream count the method stops here, but both counts read
			// above are already stored.
			if (Exchanger.NumberOfStreams <= 0)
			{
                return;
			}

            // Streams are numbered from 1, matching the 1-based result arrays.
            for (int x = 1; x <= Exchanger.NumberOfStreams; ++x)
            {
                // One slot per possible bundle. Slots for bundles that do not exist stay 0, and
                // only the exact value 1 counts as occupied below. The scans index up to
                // NumberOfBundles - 1, so three slots cover the one-to-three range
                // CheckStreamsAndBundles tests before this runs.
                List<int> occupancy = new List<int>(3);
                occupancy.Add(0);
                occupancy.Add(0);
                occupancy.Add(0);

                if (Exchanger.NumberOfBundles >= 1)
                {
                    // Convert.ToInt32 throws FormatException on text that is not an integer,
                    // unlike the TryParse calls below.
                    occupancy[0] = Convert.ToInt32(app.GetResultArray("OccupancyBundle1", false).get_szValues((short)x));
                }
                if (Exchanger.NumberOfBundles >= 2)
                {
                    occupancy[1] = Convert.ToInt32(app.GetResultArray("OccupancyBundle2", false).get_szValues((short)x));

                }
                if (Exchanger.NumberOfBundles >= 3)
                {
                    occupancy[2] = Convert.ToInt32(app.GetResultArray("OccupancyBundle3", false).get_szValues((short)x));

                }

                int dir, side;
                dir = 0;
                side = 0;
                // Int32.TryParse sets the out value to 0 when parsing fails, so an unreadable
                // direction or side is treated as the value 0.
                Int32.TryParse(app.GetResultArray("Strm_FlowDirection", false).get_szValues((short)x), out dir);
                Int32.TryParse(app.GetResultArray("StrSpec_Side", false).get_szValues((short)x), out side);

                // PushPull scans from the last bundle down, so the start is the highest-numbered
                // occupied bundle and the end the lowest. Example with three bundles and occupancy
                // [1,0,1]: m=2 sets start=end=2, m=1 is skipped, and m=0 sets end=0, so In goes on
                // BundleList[2] and Out on BundleList[0].
                if (dir == (Int32)CEns_MCHE_Dir_t.ECHE_PushPull)
                {
                    int startBundle = -1;
                    int endBundle = -1;
                    for (int m = Exchanger.NumberOfBundles - 1; m >= 0; --m)
                    {
                        if ((startBundle == -1) && (occupancy[m] == 1))
                        {
                            startBundle = m;
                            endBundle = m;
                        }
                        else if ((startBundle != -1) && (occupancy[m] == 1))
                        {
                            endBundle = m;
                        }

                    }
                    // A stream occupying one bundle gets both its In and Out entries there. A
                    // stream with no occupied bundle, or with a side that is neither shell nor
                    // tube, is not placed at all.
                    if ((side == (Int32)CEns_MCHE_Sides_t.ECHE_Shell_Side) && (startBundle != -1))
                    {
                        Stream streamIn = new Stream();
                        streamIn.StreamNumber = x;
                        streamIn.StreamType = StreamType.In;
                        Exchanger.BundleList[startBundle].ShellSideStreams.Add(streamIn);
                        Stream streamOut = new Stream();
                        streamOut.StreamNumber = x;
                        streamOut.StreamType = StreamType.Out;
                        Exchanger.BundleList[endBundle].ShellSideStreams.Add(streamOut);
                    }
                    else if ((side == (Int32)CEns_MCHE_Sides_t.ECHE_Tube_Side) && (startBundle != -1))
                    {
                        Stream streamIn = new Stream();
                        streamIn.StreamNumber = x;
                        streamIn.StreamType = StreamType.In;
                        Exchanger.BundleList[startBundle].TubeSideStreams.Add(streamIn);
                        Stream streamOut = new Stream();
                        streamOut.StreamNumber = x;
                        streamOut.StreamType = StreamType.Out;
                        Exchanger.BundleList[endBundle].TubeSideStreams.Add(streamOut);
                    }
                }
                else if (dir == (Int32)CEns_MCHE_Dir_t.ECHE_PullPush)
                {
                    int startBundle = -1;
                    int endBundle = -1;
                    for (int m = 0; m < Exchanger.NumberOfBundles; ++m)
                    {
                        if ((startBundle == -1) && (occupancy[m] == 1))
                        {
                            startBundle = m;
                            endBundle = m;
                        }
                        else if ((startBundle != -1) && (occupancy[m] == 1))
                        {
                            endBundle = m;
                        }

                    }
                    if ((side == (Int32)CEns_MCHE_Sides_t.ECHE_Shell_Side) && (startBundle != -1))
                    {
                        Stream streamIn = new Stream();
                        streamIn.StreamNumber = x;
                        streamIn.StreamType = StreamType.In;
                        Exchanger.BundleList[startBundle].ShellSideStreams.Add(streamIn);
                        Stream streamOut = new Stream();
                        streamOut.StreamNumber = x;
                        streamOut.StreamType = StreamType.Out;
                        Exchanger.BundleList[endBundle].ShellSideStreams.Add(streamOut);
                    }
                    else if ((side == (Int32)CEns_MCHE_Sides_t.ECHE_Tube_Side) && (startBundle != -1))
                    {
                        Stream streamIn = new Stream();
                        streamIn.StreamNumber = x;
                        streamIn.StreamType = StreamType.In;
                        Exchanger.BundleList[startBundle].TubeSideStreams.Add(streamIn);
                        Stream streamOut = new Stream();
                        streamOut.StreamNumber = x;
                        streamOut.StreamType = StreamType.Out;
                        Exchanger.BundleList[endBundle].TubeSideStreams.Add(streamOut);
                    }
                }

                
            }

        }

        /// <summary>
        /// Manual refresh; it takes the same path as a RunFinished event, including notifying only
        /// when the check passes.
        /// </summary>
        public void RefreshViewModel()
        {
            app_RunFinished();
        }

        #region "Disposal functions"

        /// <summary>
        /// A second call returns at the null check. Removing a newly created delegate works because
        /// delegates compare equal by target and method.
        /// </summary>
        public void Dispose()
        {
			if (app == null)
			{
                return;
			}

            app.UnitUpdated -= new ATVInterfacesVB.IATVApp.UnitUpdatedEventHandler(app_UnitUpdated);
            app.RunFinished -= app_RunFinished;
            app = null;
        }

        #endregion

        #region "Stream Functions"
        
        /// <summary>
        /// Concatenates the shell-side lists of the first NumberOfBundles bundles in bundle order,
        /// returning a new list on each call. Within a bundle, entries are in ascending stream
        /// number, with a stream's In before its Out when both sit there.
        /// </summary>
        public List<Stream> GetShellSideStreams()
        {
            return Exchanger.BundleList.Take(Exchanger.NumberOfBundles).SelectMany(b => b.ShellSideStreams).ToList();
        }

        /// <summary>
        /// Same as GetShellSideStreams, for the tube-side lists.
        /// </summary>
        public List<Stream> GetTubeSideStreams()
        {
            return Exchanger.BundleList.Take(Exchanger.NumberOfBundles).SelectMany(b => b.TubeSideStreams).ToList();
        }
		
		
        #endregion

        #region "Private functions and my locals"
		/// <summary>
		/// Gate for a refresh; it reads the counts through GetScalar, while the Get methods read
		/// them through GetResultScalar. Example: 20 streams and 3 shells returns true, and 4
		/// shells or 21 streams returns false.
		/// </summary>
		private Boolean CheckStreamsAndBundles()
        {
            int NumStreams = Convert.ToInt32(app.GetScalar("Exch_NumStreams", 0).szValue);
            int NumShells = Convert.ToInt32(app.GetScalar("MCHE_NumShells", 0).szValue);
			
			// On failure it clears the bundles and publishes a new exchanger before returning
			// false, so callers only need to skip their reads. A negative stream count is not
			// caught here; GetStreamData stops on it.
			if ((NumStreams > 20) || (NumShells > 3) || (NumShells < 1))
			{
                MyExchanger.ClearBundles();
                MyExchanger = new Exchanger(Exchanger);
				return false;
			}

            // Zero streams still returns true, and the refresh then stops at GetStreamData's count
            // check.
            if (NumStreams == 0)
            {
                MyExchanger.NumberOfStreams = 0;
            }

			return true;
        }
        #endregion
	}
}
