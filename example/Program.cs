using System;
using System.Windows;
using System.Windows.Controls;
using ATVInterfacesVB;

namespace CoilWoundDiagrams.Example
{
    /// <summary>
    /// Does the host's part: fills the stand-in host with a small three-bundle exchanger, and
    /// shows both diagram controls, each given the app through SetApp.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var app = new StandInATVApp();
            app.SetScalar("Exch_NumStreams", "5");
            app.SetScalar("MCHE_NumShells", "3");
            // Streams 1 and 4 on the shell side, 2, 3 and 5 on the tube side;
            // flow direction 1 is stream flow, 2 pass flow.
            app.SetArray("OccupancyBundle1", "", 1, "1", "1", "1", "0", "0");
            app.SetArray("OccupancyBundle2", "", 1, "1", "1", "0", "1", "1");
            app.SetArray("OccupancyBundle3", "", 1, "1", "0", "0", "1", "0");
            app.SetArray("StrSpec_FlowDirection", "", 1, "2", "1", "1", "1", "2");
            app.SetArray("StrSpec_Shellside", "", 1, "1", "2", "2", "1", "2");
            // Sizes in metres, shown in millimetres.
            app.SetArray("ShellDiameterInt", "mm", 1000, "3.2", "3.8", "4.4");
            app.SetArray("BundleOD", "mm", 1000, "3", "3.6", "4.2");
            app.SetArray("BundleHeightEst", "mm", 1000, "3", "3.5", "4");
            app.SetArray("MandrelOD", "mm", 1000, "0.6", "0.8", "1");

            var streamDiagram = new CoilWoundStreamDiagramControl();
            streamDiagram.SetApp(app);
            var exchangerDiagram = new CoilWoundExchangerDiagramControl();
            exchangerDiagram.SetApp(app);

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(streamDiagram);
            panel.Children.Add(exchangerDiagram);
            new Application().Run(new Window { Title = "CoilWoundDiagrams example", Content = panel, SizeToContent = SizeToContent.WidthAndHeight });
        }
    }
}
