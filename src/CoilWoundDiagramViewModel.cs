/*
 * Builds a diagram model of a multi-bundle exchanger from data held by the host application. It
 * reads the stream count, bundle count, per-stream bundle occupancy, flow direction and side, then
 * places In and Out Stream markers on bundles and fills each bundle's SI dimensions and
 * unit-formatted display strings. Every rebuild, whether from the constructor, DataChecked,
 * UnitUpdated or RefreshViewModel, follows the same order: CheckStreamsAndBundles, then
 * GetStreamData, then GetBundleData, then a fresh Exchanger is assigned through MyExchanger so
 * bindings are told to refresh. The Exchanger field and the host reference app are the shared
 * state, and Dispose unhooks the host events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using ATVInterfacesVB;
using System.Windows;

namespace CoilWoundDiagrams
{
    /// <summary>
    /// View model bound by the diagram view; it owns one Exchanger at a time and replaces it
    /// wholesale after each rebuild rather than raising per-property notifications.
    /// </summary>
    public class CoilWoundDiagramViewModel : INotifyPropertyChanged, IDisposable
    {
        // Constructor
        public CoilWoundDiagramViewModel(IATVApp papp)
        {
            // app must be stored before CheckStreamsAndBundles runs, because that check and both
            // Get methods read everything through it.
            this.app = papp;
            // When the counts are out of range, CheckStreamsAndBundles has already cleared and
            // republished the exchanger, so no stream or bundle data is read here.
            if (CheckStreamsAndBundles() == true)
            {
                // GetStreamData goes first because it begins with ClearBundles and sets
                // NumberOfBundles; GetBundleData then adds the dimensions to the bundles it left.
                GetStreamData();
                GetBundleData();
            }
            // Goes through the MyExchanger setter so PropertyChanged is raised with a null name
            // once the new data is in place.
            MyExchanger = new Exchanger(this.Exchanger);

            // wire up IATVApp events
            this.app.DataChecked += new IATVApp.DataCheckedEventHandler(app_DataChecked);
            this.app.UnitUpdated += new IATVApp.UnitUpdatedEventHandler(app_UnitUpdated);
        }

        // This one gets called when data in IATV has changed.
        void app_DataChecked()
        {
            // On a failed check the early return skips both Get methods; the emptied exchanger
            // published by the check is what the view shows.
            if (CheckStreamsAndBundles() == false)
            {
                return;
            }
            GetStreamData();
            GetBundleData();
            MyExchanger = new Exchanger(this.Exchanger);
        }

        // This one gets called when units changed.
        void app_UnitUpdated(short unitCode)
        {
            // unitCode is ignored; a full rebuild is needed because the display strings come from
            // get_szValues in the current units and carry the current Uom text, while the numeric
            // fields stay in SI.
            app_DataChecked();
        }

        /// <summary>
        /// For each bundle, the SI value of shell diameter, bundle OD and bundle height goes into a
        /// numeric property, and the same array read in display units goes into a string property.
        /// Mandrel OD is stored only as an SI number. Array positions are 1-based, so position 1
        /// feeds bundleOne, 2 feeds bundleTwo and 3 feeds bundleThree.
        /// </summary>
        private void GetBundleData()
        {

            // Get the number of bundles
            Exchanger.NumberOfBundles = Convert.ToInt32(this.app.GetScalar("MCHE_NumShells", 0).szValue);

            // Only bundle counts of 3, 2 and 1 set any values; any other count leaves the bundles
            // as GetStreamData left them. CheckStreamsAndBundles keeps the count within 1 to 3
            // before this runs.
            if (Exchanger.NumberOfBundles == 3)
            {
                double shellOne = 0;
                double shellTwo = 0;
                double shellThree = 0;
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("ShellDiameterInt", false).get_szValuesPureSI(1), ref shellOne);
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("ShellDiameterInt", false).get_szValuesPureSI(2), ref shellTwo);
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("ShellDiameterInt", false).get_szValuesPureSI(3), ref shellThree);
                // These numeric properties receive the SI reading, made before the same locals are
                // reused for the display-unit reading below.
                Exchanger.bundleOne.ShellDiameter = shellOne;
                Exchanger.bundleTwo.ShellDiameter = shellTwo;
                Exchanger.bundleThree.ShellDiameter = shellThree;
                // Doubles are copied on assignment, so reusing shellOne here does not change
                // ShellDiameter, which already holds the SI value.
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("ShellDiameterInt", false).get_szValues(1), ref shellOne);
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("ShellDiameterInt", false).get_szValues(2), ref shellTwo);
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("ShellDiameterInt", false).get_szValues(3), ref shellThree);
                // The string is written only for a value above zero, so a zero or negative display
                // value leaves whatever string the bundle already held.
                if (shellOne > 0)
                {
                    // "0.##" keeps at most two decimals and drops trailing zeros: 1234.567 becomes
                    // "1234.57 " and 1500.0 becomes "1500 ", and the array's Uom text is appended
                    // after the space.
                    Exchanger.bundleOne.shellDiameterStr = string.Format("{0:0.##} ", shellOne) + this.app.GetArray("ShellDiameterInt", false).Uom;
                }
                if (shellTwo > 0)
                {
                    Exchanger.bundleTwo.shellDiameterStr = string.Format("{0:0.##} ", shellTwo) + this.app.GetArray("ShellDiameterInt", false).Uom;
                }
                if (shellThree > 0)
                {
                    Exchanger.bundleThree.shellDiameterStr = string.Format("{0:0.##} ", shellThree) + this.app.GetArray("ShellDiameterInt", false).Uom;
                }


                double odOne = 0;
                double odTwo = 0;
                double odThree = 0;
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleOD", false).get_szValuesPureSI(1), ref odOne);
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleOD", false).get_szValuesPureSI(2), ref odTwo);
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleOD", false).get_szValuesPureSI(3), ref odThree);
                Exchanger.bundleOne.BundleDiameter = odOne;
                Exchanger.bundleTwo.BundleDiameter = odTwo;
                Exchanger.bundleThree.BundleDiameter = odThree;
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleOD", false).get_szValues(1), ref odOne);
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleOD", false).get_szValues(2), ref odTwo);
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleOD", false).get_szValues(3), ref odThree);
                if (odOne > 0)
                {
                    Exchanger.bundleOne.bundleDiameterStr = string.Format("{0:0.##} ", odOne) + this.app.GetArray("BundleOD", false).Uom;
                }
                if (odTwo > 0)
                {
                    Exchanger.bundleTwo.bundleDiameterStr = string.Format("{0:0.##} ", odTwo) + this.app.GetArray("BundleOD", false).Uom;
                }
                if (odThree > 0)
                {
                    Exchanger.bundleThree.bundleDiameterStr = string.Format("{0:0.##} ", odThree) + this.app.GetArray("BundleOD", false).Uom;
                }

                double heightOne = 0;
                double heightTwo = 0;
                double heightThree = 0;
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleHeightEst", false).get_szValuesPureSI(1), ref heightOne);
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleHeightEst", false).get_szValuesPureSI(2), ref heightTwo);
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleHeightEst", false).get_szValuesPureSI(3), ref heightThree);
                Exchanger.bundleOne.BundleHeight = heightOne;
                Exchanger.bundleTwo.BundleHeight = heightTwo;
                Exchanger.bundleThree.BundleHeight = heightThree;
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleHeightEst", false).get_szValues(1), ref heightOne);
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleHeightEst", false).get_szValues(2), ref heightTwo);
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleHeightEst", false).get_szValues(3), ref heightThree);
                if (heightOne > 0)
                {
                    Exchanger.bundleOne.bundleHeightStr = string.Format("{0:0.##} ", heightOne) + this.app.GetArray("BundleHeightEst", false).Uom;
                }
                if (heightTwo > 0)
                {
                    Exchanger.bundleTwo.bundleHeightStr = string.Format("{0:0.##} ", heightTwo) + this.app.GetArray("BundleHeightEst", false).Uom;
                }
                if (heightThree > 0)
                {
                    Exchanger.bundleThree.bundleHeightStr = string.Format("{0:0.##} ", heightThree) + this.app.GetArray("BundleHeightEst", false).Uom;
                }

                // Mandrel OD has no display-unit pass or string, unlike the three dimensions
                // above.
                double mandrelOne = 0;
                double mandrelTwo = 0;
                double mandrelThree = 0;
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("MandrelOD", false).get_szValuesPureSI(1), ref mandrelOne);
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("MandrelOD", false).get_szValuesPureSI(2), ref mandrelTwo);
                CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("MandrelOD", false).get_szValuesPureSI(3), ref mandrelThree);
                Exchanger.bundleOne.MandrelDiameter = mandrelOne;
                Exchanger.bundleTwo.MandrelDiameter = mandrelTwo;
                Exchanger.bundleThree.MandrelDiameter = mandrelThree;
            }
            else
            {
                // Same steps as the three-bundle branch, limited to array positions 1 and 2.
                if (Exchanger.NumberOfBundles == 2)
                {
                    double shellOne = 0;
                    double shellTwo = 0;
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("ShellDiameterInt", false).get_szValuesPureSI(1), ref shellOne);
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("ShellDiameterInt", false).get_szValuesPureSI(2), ref shellTwo);
                    Exchanger.bundleOne.ShellDiameter = shellOne;
                    Exchanger.bundleTwo.ShellDiameter = shellTwo;
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("ShellDiameterInt", false).get_szValues(1), ref shellOne);
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("ShellDiameterInt", false).get_szValues(2), ref shellTwo);
                    if (shellOne > 0)
                    {
                        Exchanger.bundleOne.shellDiameterStr = string.Format("{0:0.##} ", shellOne) + this.app.GetArray("ShellDiameterInt", false).Uom;
                    }
                    if (shellTwo > 0)
                    {
                        Exchanger.bundleTwo.shellDiameterStr = string.Format("{0:0.##} ", shellTwo) + this.app.GetArray("ShellDiameterInt", false).Uom;
                    }


                    double odOne = 0;
                    double odTwo = 0;
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleOD", false).get_szValuesPureSI(1), ref odOne);
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleOD", false).get_szValuesPureSI(2), ref odTwo);
                    Exchanger.bundleOne.BundleDiameter = odOne;
                    Exchanger.bundleTwo.BundleDiameter = odTwo;
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleOD", false).get_szValues(1), ref odOne);
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleOD", false).get_szValues(2), ref odTwo);
                    if (odOne > 0)
                    {
                        Exchanger.bundleOne.bundleDiameterStr = string.Format("{0:0.##} ", odOne) + this.app.GetArray("BundleOD", false).Uom;
                    }
                    if (odTwo > 0)
                    {
                        Exchanger.bundleTwo.bundleDiameterStr = string.Format("{0:0.##} ", odTwo) + this.app.GetArray("BundleOD", false).Uom;
                    }

                    double heightOne = 0;
                    double heightTwo = 0;
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleHeightEst", false).get_szValuesPureSI(1), ref heightOne);
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleHeightEst", false).get_szValuesPureSI(2), ref heightTwo);
                    Exchanger.bundleOne.BundleHeight = heightOne;
                    Exchanger.bundleTwo.BundleHeight = heightTwo;
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleHeightEst", false).get_szValues(1), ref heightOne);
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleHeightEst", false).get_szValues(2), ref heightTwo);
                    if (heightOne > 0)
                    {
                        Exchanger.bundleOne.bundleHeightStr = string.Format("{0:0.##} ", heightOne) + this.app.GetArray("BundleHeightEst", false).Uom;
                    }
                    if (heightTwo > 0)
                    {
                        Exchanger.bundleTwo.bundleHeightStr = string.Format("{0:0.##} ", heightTwo) + this.app.GetArray("BundleHeightEst", false).Uom;
                    }

                    double mandrelOne = 0;
                    double mandrelTwo = 0;
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("MandrelOD", false).get_szValuesPureSI(1), ref mandrelOne);
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("MandrelOD", false).get_szValuesPureSI(2), ref mandrelTwo);
                    Exchanger.bundleOne.MandrelDiameter = mandrelOne;
                    Exchanger.bundleTwo.MandrelDiameter = mandrelTwo;
                }
                else if (Exchanger.NumberOfBundles == 1)
                {
                    // Single-bundle case: only position 1 of each array is read.
                    double shellOne = 0;
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("ShellDiameterInt", false).get_szValuesPureSI(1), ref shellOne);
                    Exchanger.bundleOne.ShellDiameter = shellOne;
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("ShellDiameterInt", false).get_szValues(1), ref shellOne);
                    if (shellOne > 0)
                    {
                        Exchanger.bundleOne.shellDiameterStr = string.Format("{0:0.##} ", shellOne) + this.app.GetArray("ShellDiameterInt", false).Uom;
                    }

                    double odOne = 0;
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleOD", false).get_szValuesPureSI(1), ref odOne);
                    Exchanger.bundleOne.BundleDiameter = odOne;
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleOD", false).get_szValues(1), ref odOne);
                    if (odOne > 0)
                    {
                        Exchanger.bundleOne.bundleDiameterStr = string.Format("{0:0.##} ", odOne) + this.app.GetArray("BundleOD", false).Uom;
                    }

                    double heightOne = 0;
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleHeightEst", false).get_szValuesPureSI(1), ref heightOne);
                    Exchanger.bundleOne.BundleHeight = heightOne;
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("BundleHeightEst", false).get_szValues(1), ref heightOne);
                    if (heightOne > 0)
                    {
                        Exchanger.bundleOne.bundleHeightStr = string.Format("{0:0.##} ", heightOne) + this.app.GetArray("BundleHeightEst", false).Uom;
                    }

                    double mandrelOne = 0;
                    CIntlSafeConversion.TryParseIntSafeDouble(this.app.GetArray("MandrelOD", false).get_szValuesPureSI(1), ref mandrelOne);
                    Exchanger.bundleOne.MandrelDiameter = mandrelOne;
                }
            }
        }

        /// <summary>
        /// Public view of the Exchanger field for binding; callers replace it with a new instance
        /// instead of editing it in place so that the setter's notification fires.
        /// </summary>
        public Exchanger MyExchanger
        {
            get { return this.Exchanger; }
            set
            {
                this.Exchanger = value;
                // A null property name in PropertyChangedEventArgs tells WPF bindings that every
                // property on this object may have changed.
                this.NotifyPropertyChanged(null);
            }
        }

        /// <summary>
        /// Rebuilds the stream markers from scratch. For each stream number from 1 to
        /// NumberOfStreams it reads which bundles the stream occupies, its flow direction (1 stream
        /// flow, 2 pass flow) and its side (1 shell, 2 tube). It then adds one In and one Out
        /// Stream to the chosen bundles' side lists.
        /// </summary>
        private void GetStreamData()
        {
            // Always start with an empty exchanger...
            Exchanger.ClearBundles();

            // Determine if we have 1, 2, or 3 bundle(s)...
            Exchanger.NumberOfStreams = Convert.ToInt32(this.app.GetScalar("Exch_NumStreams", 0).szValue);
            // Also read again in GetBundleData; the two reads must agree, which holds because both
            // run in one rebuild from the same host scalar.
            Exchanger.NumberOfBundles = Convert.ToInt32(this.app.GetScalar("MCHE_NumShells", 0).szValue);
            // Occupancy for each of 2 or 3 shells...
            for (int streamID = 1; streamID <= Exchanger.NumberOfStreams; streamID++)
            {
                // Entries for bundles that do not exist stay 0 and count as unoccupied; only a
                // value of exactly 1 marks a bundle as occupied.
                int[] occupancy = new int[3];
                if (Exchanger.NumberOfBundles >= 1)
                {
                    // Int32.TryParse writes 0 on failure, so a missing or non-numeric entry means
                    // the stream does not occupy that bundle. The arrays are indexed by stream
                    // number, not by bundle.
                    Int32.TryParse(this.app.GetArray("OccupancyBundle1", false).get_szValuesPureSI((short)streamID), out occupancy[0]);
                }
                if (Exchanger.NumberOfBundles >= 2)
                {
                    Int32.TryParse(this.app.GetArray("OccupancyBundle2", false).get_szValuesPureSI((short)streamID), out occupancy[1]);
                }
                if (Exchanger.NumberOfBundles >= 3)
                {
                    Int32.TryParse(this.app.GetArray("OccupancyBundle3", false).get_szValuesPureSI((short)streamID), out occupancy[2]);
                }

                // StreamFlow = 1, PassFlow = 2
                int flowDirection = 0;
                int shellOrTube = 0;
                // A failed parse leaves 0, which matches neither 1 nor 2, so no markers are
                // created for that stream.
                Int32.TryParse(this.app.GetArray("StrSpec_FlowDirection", false).get_szValuesPureSI((short)streamID), out flowDirection);
                // Shellside = 1, Tubeside = 2
                Int32.TryParse(this.app.GetArray("StrSpec_Shellside", false).get_szValuesPureSI((short)streamID), out shellOrTube);
                // Create streams
                if (flowDirection == 2) // PassFlow
                {
                    // Pass flow scans from the last bundle toward the first. The first occupied
                    // bundle met (the highest index) takes the input, and each later hit lowers
                    // the output index. For example, occupancy [1,0,1] gives input 2 and output 0.
                    int inputFirstIndex = -1;   // input stream index
                    int outputLastIndex = -1;  // output stream index
                    // Figure out where the input and output streams go
                    for (int i = Exchanger.NumberOfBundles - 1; i >= 0; i--) // start from back, to get correct flow orientation
                    {
                        // For input, track side-most bundle touched...
                        if ((inputFirstIndex == -1) && (occupancy[i] == 1))
                        {
                            // Output starts equal to input, so a stream occupying a single bundle
                            // gets its In and Out markers on that same bundle.
                            inputFirstIndex = i;
                            outputLastIndex = i;
                        }
                        // For output, track center-most bundle touched...
                        else if ((inputFirstIndex != -1) && (occupancy[i] == 1))
                        {
                            // Overwritten on each further occupied bundle, so it ends at the
                            // occupied bundle nearest index 0.
                            outputLastIndex = i;
                        }
                    }
                    // Create streams...
                    if ((shellOrTube == 1) && (inputFirstIndex != -1)) // Shellside
                    {
                        // Shellside stream input on first occupied bundle...
                        Stream inShellStream = new Stream();
                        // In and Out markers share the stream number; only StreamType tells them
                        // apart.
                        inShellStream.StreamNumber = streamID;
                        inShellStream.StreamType = StreamType.In;
                        // BundleList is indexed from 0 here, unlike the 1-based host arrays, and
                        // inputFirstIndex is always below NumberOfBundles. A stream that occupies
                        // no bundle never reaches this point because of the -1 check.
                        Exchanger.BundleList[inputFirstIndex].ShellSideStreams.Add(inShellStream);

                        // Shellside stream output on last occupied bundle...
                        Stream outShellStream = new Stream();
                        outShellStream.StreamNumber = streamID;
                        outShellStream.StreamType = StreamType.Out;
                        Exchanger.BundleList[outputLastIndex].ShellSideStreams.Add(outShellStream);
                    }
                    else if ((shellOrTube == 2) && (inputFirstIndex != -1)) // Tubeside
                    {
                        // Tubeside stream input on first occupied bundle...
                        Stream inTubeStream = new Stream();
                        // Tube-side markers go into TubeSideStreams, so one stream number appears
                        // only in the list for its own side.
                        inTubeStream.StreamNumber = streamID;
                        inTubeStream.StreamType = StreamType.In;
                        Exchanger.BundleList[inputFirstIndex].TubeSideStreams.Add(inTubeStream);

                        // Tubeside stream output on last occupied bundle...
                        Stream outTubeStream = new Stream();
                        outTubeStream.StreamNumber = streamID;
                        outTubeStream.StreamType = StreamType.Out;
                        Exchanger.BundleList[outputLastIndex].TubeSideStreams.Add(outTubeStream);
                    }
                }
                else if (flowDirection == 1) // StreamFlow
                {
                    // Stream flow scans forward, so input goes to the lowest occupied index and
                    // output to the highest. The same occupancy [1,0,1] gives input 0 and output
                    // 2, the mirror of pass flow.
                    int inputFirstIndex = -1;   // input stream index
                    int outputLastIndex = -1;  // output stream index
                    // Figure out where the input and output streams go
                    for (int i = 0; i < Exchanger.NumberOfBundles; i++) // start from front
                    {
                        // For input, track first bundle touched...
                        if ((inputFirstIndex == -1) && (occupancy[i] == 1))
                        {
                            inputFirstIndex = i;
                            outputLastIndex = i;
                        }
                        // For output, track last bundle touched...
                        else if ((inputFirstIndex != -1) && (occupancy[i] == 1))
                        {
                            outputLastIndex = i;
                        }
                    }
                    // Create streams...
                    if ((shellOrTube == 1) && (inputFirstIndex != -1)) // Shellside
                    {
                        // Shellside stream input on first occupied bundle...
                        Stream inShellStream = new Stream();
                        inShellStream.StreamNumber = streamID;
                        inShellStream.StreamType = StreamType.In;
                        Exchanger.BundleList[inputFirstIndex].ShellSideStreams.Add(inShellStream);

                        // Shellside stream output on last occupied bundle...
                        Stream outShellStream = new Stream();
                        outShellStream.StreamNumber = streamID;
                        outShellStream.StreamType = StreamType.Out;
                        Exchanger.BundleList[outputLastIndex].ShellSideStreams.Add(outShellStream);
                    }
                    else if ((shellOrTube == 2) && (inputFirstIndex != -1)) // Tubeside
                    {
                        // Tubeside stream input on first occupied bundle...
                        Stream inTubeStream = new Stream();
                        inTubeStream.StreamNumber = streamID;
                        inTubeStream.StreamType = StreamType.In;
                        Exchanger.BundleList[inputFirstIndex].TubeSideStreams.Add(inTubeStream);

                        // Tubeside stream output on last occupied bundle...
                        Stream outTubeStream = new Stream();
                        outTubeStream.StreamNumber = streamID;
                        outTubeStream.StreamType = StreamType.Out;
                        Exchanger.BundleList[outputLastIndex].TubeSideStreams.Add(outTubeStream);
                    }
                }
            }
        }

        /// <summary>
        /// Public way to force the same rebuild the host's DataChecked event triggers.
        /// </summary>
        public void RefreshViewModel()
        {
            app_DataChecked();
        }
        public List<Stream> GetShellSideStreams()
        {
            // Take limits the result to the bundles in use. SelectMany flattens them in bundle
            // order, then insertion order, so a pass-flow stream on bundles 2 and 0 appears with
            // its Out marker before its In marker.
            return Exchanger.BundleList.Take(Exchanger.NumberOfBundles).SelectMany(b => b.ShellSideStreams).ToList();
        }

        public List<Stream> GetTubeSideStreams()
        {
            // Same flattening as GetShellSideStreams, over the tube-side lists.
            return Exchanger.BundleList.Take(Exchanger.NumberOfBundles).SelectMany(b => b.TubeSideStreams).ToList();
        }

        public void Dispose()
        {
            // Setting app to null below makes a second Dispose call do nothing.
            if (this.app != null)
            {
                // unregister handlers
                this.app.DataChecked -= new IATVApp.DataCheckedEventHandler(app_DataChecked);
                this.app.UnitUpdated -= new IATVApp.UnitUpdatedEventHandler(app_UnitUpdated);
                this.app = null;
            }
        }

        /// <summary>
        /// Accepts at most 20 streams and between 1 and 3 bundles. On any other counts it empties
        /// and republishes the exchanger and returns false so callers skip reading data. Zero
        /// streams is accepted, so the stream loop in GetStreamData simply adds nothing.
        /// </summary>
        private bool CheckStreamsAndBundles()
        {
            int numStreams = Convert.ToInt32(this.app.GetScalar("Exch_NumStreams", 0).szValue);
            int numBundles = Convert.ToInt32(this.app.GetScalar("MCHE_NumShells", 0).szValue);

            if ((numStreams > 20) || (numBundles > 3) || (numBundles < 1))
            {
                // Clears the current instance before it is used to build the replacement, so the
                // view receives an exchanger with no bundle content.
                MyExchanger.ClearBundles();
                MyExchanger = new Exchanger(this.Exchanger);
                return false;
            }
            else if(numStreams == 0)
            {
                //Set it explicitly to 0 and return true.
                //The callers call GetStreamData and GetBundleData and that eventually calls ClearBundles on
                //the Exchanger which removes the streams from MyExchanger and NotifyPropertyChanged.
                MyExchanger.NumberOfStreams = 0;
                return true;
            }

            return true;
        }

        /// <summary>
        /// Host data source for every scalar and array read; null after Dispose.
        /// </summary>
        private IATVApp app;
        /// <summary>
        /// Shared model written by GetStreamData and GetBundleData; the MyExchanger setter replaces
        /// this same field.
        /// </summary>
        public Exchanger Exchanger = new Exchanger();

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            // Reading the event once into a null check avoids raising it when nothing is
            // subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
