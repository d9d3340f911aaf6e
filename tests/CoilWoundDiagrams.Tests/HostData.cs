using System;
using System.Collections.Generic;
using System.Linq;
using ATVInterfacesVB;
using CoilWoundDiagrams;

namespace CoilWoundDiagrams.Tests
{
    /// <summary>
    /// A three-bundle exchanger set into the stand-in host, as inputs and as results.
    /// Stream 1: shell side, occupies bundles 1-3, pass flow (push-pull).
    /// Stream 2: tube side, occupies bundles 1-2, stream flow (pull-push).
    /// Stream 3: tube side, only bundle 2, pass flow.
    /// Stream 4: shell side, occupies bundles 2-3, stream flow.
    /// </summary>
    static class HostData
    {
        public static StandInATVApp ThreeBundles()
        {
            var app = new StandInATVApp();
            SetStreams(app.SetScalar, app.SetArray, "StrSpec_FlowDirection", "StrSpec_Shellside");
            SetSizes(app.SetArray, "BundleOD", "BundleHeightEst", "m", 1);
            SetStreams(app.SetResultScalar, app.SetResultArray, "Strm_FlowDirection", "StrSpec_Side");
            SetSizes(app.SetResultArray, "BundleDiameter", "BundleHeight", "m", 1);
            return app;
        }

        static void SetStreams(Action<string, string> setScalar, ArraySetter set, string flowName, string sideName)
        {
            setScalar("Exch_NumStreams", "4");
            setScalar("MCHE_NumShells", "3");
            set("OccupancyBundle1", "", 1, "1", "1", "0", "0");
            set("OccupancyBundle2", "", 1, "1", "1", "1", "1");
            set("OccupancyBundle3", "", 1, "1", "0", "0", "1");
            set(flowName, "", 1, "2", "1", "2", "1");
            set(sideName, "", 1, "1", "2", "2", "1");
        }

        public delegate void ArraySetter(string name, string uom, double factor, params string[] siValues);

        public static void SetSizes(ArraySetter set, string bundleName, string heightName, string uom, double factor)
        {
            set("ShellDiameterInt", uom, factor, "2.5", "3", "2.8");
            set(bundleName, uom, factor, "2.3", "2.8", "2.6");
            set(heightName, uom, factor, "10", "12", "8");
            set("MandrelOD", uom, factor, "0.5", "0.6", "0.4");
        }

        /// <summary>
        /// The entries of one side of one bundle, as "In 1" or "Out 4", in order.
        /// </summary>
        public static string[] Entries(List<Stream> side)
        {
            return side.Select(s => s.StreamType + " " + s.StreamNumber).ToArray();
        }
    }
}
