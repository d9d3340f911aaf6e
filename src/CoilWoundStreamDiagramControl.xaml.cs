/*
 * Draws a schematic of a stacked exchanger with up to three levels. Each level has a bundle, a
 * shell and mandrels, with end caps at the top and bottom, slanted taper lines where shell widths
 * change, and In and Out labels and arrows for the shell side and the tube side. A change to
 * MyExchanger is copied into the Exchanger field and handed to RefreshUserControl. That method
 * maps the bundle diameters to small, medium or large presets, then queues FixTaperCoordinates,
 * ApplyChanges and ApplyStreams on the dispatcher. The order matters because each step reads
 * fields or visibility that the earlier ones set.
 */
using ATVInterfacesVB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CoilWoundDiagrams
{
    /// <summary>
    /// Interaction logic for CoilWoundStreamDiagramControl.xaml. This diagram can accomodate up to three bundles of different diameters.
    /// The height and diameter of the bundles, the diameter of the mandrels, and the diameter of the shells
    /// can all be changed through the heat exchanger's properties. Use ApplyChanges() to see how those objects are 
    /// computed; use FixTaperCoordinates() for how the taper canvases are formulated.
    /// </summary>
    public partial class CoilWoundStreamDiagramControl : UserControl
    {
        /// <summary>
        /// Registers MyExchanger with a new Exchanger as its default value and MyExchangerChanged
        /// as its change callback. WPF runs the callback only when the effective value changes, so
        /// the default value never triggers a refresh; the constructor draws the initial state
        /// itself.
        /// </summary>
        public static DependencyProperty MyExchangerProperty =
            DependencyProperty.Register("MyExchanger", typeof(Exchanger), typeof(CoilWoundStreamDiagramControl),
                new FrameworkPropertyMetadata(new Exchanger(), MyExchangerChanged));

        /// <summary>
        /// CLR wrapper over the dependency property. Bindings and styles call SetValue directly and
        /// skip this setter, so any reaction to a new exchanger has to live in MyExchangerChanged
        /// rather than here.
        /// </summary>
        public Exchanger MyExchanger
        {
            get { return (Exchanger)GetValue(MyExchangerProperty); }
            set { SetValue(MyExchangerProperty, value); }
        }

        /// <summary>
        /// Static change callback, where d is the control whose property changed. The new value
        /// must not be null, because RefreshUserControl reads NumberOfBundles from it straight
        /// away.
        /// </summary>
        private static void MyExchangerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CoilWoundStreamDiagramControl ctrl = (CoilWoundStreamDiagramControl)d;
            // Drawing code reads this field rather than the dependency property, so the field is
            // brought in step with the property before the redraw.
            ctrl.Exchanger = (Exchanger)e.NewValue;
            ctrl.RefreshUserControl();
        }

        /// <summary>
        /// Drawn heights of the top, middle and bottom bundle rectangles. SetDefaultDimensions and
        /// UpdateBundleDimensions set them from the preset heights below.
        /// </summary>
        private double bundleOneHeight, bundleTwoHeight, bundleThreeHeight;

        /// <summary>
        /// Widths of the inner bundle rectangles. FixTaperCoordinates compares these, not the shell
        /// widths, to choose a taper case. That works because in every assignment shown a bundle
        /// and its shell take presets of the same size class, so both keep the same order.
        /// </summary>
        private double bundleOneDiameter, bundleTwoDiameter, bundleThreeDiameter;

        /// <summary>
        /// Widths of the three shells and the values the taper lines and end caps are built from.
        /// Within a size class each shell is 30 or 40 units wider than its bundle: 70 against 40,
        /// 80 against 50, 100 against 60.
        /// </summary>
        private double shellOneDiameter, shellTwoDiameter, shellThreeDiameter;

        /// <summary>
        /// Widths of firstMandrel through fourthMandrel. mandrelOne follows bundle one's size
        /// class, mandrelTwo and mandrelThree both follow bundle two's, and mandrelFour follows
        /// bundle three's. ApplyChanges also reuses these values for the zeroMandrel and
        /// lastMandrel end pieces.
        /// </summary>
        private double mandrelOneDiameter, mandrelTwoDiameter, mandrelThreeDiameter, mandrelFourDiameter;

        /// <summary>
        /// Preset heights for the small, medium and large classes. The largest, 80, equals the
        /// bundle row height that ShowAllBundles restores, so the tallest rectangle exactly fills
        /// its row.
        /// </summary>
        private double smallBundleHeight = 60, mediumBundleHeight = 70, largeBundleHeight = 80;

        /// <summary>
        /// Preset bundle widths. Within each class the widths keep the order mandrel &lt; bundle
        /// &lt; shell, for example 30 &lt; 50 &lt; 80 for medium.
        /// </summary>
        private double smallBundleDiameter = 40, mediumBundleDiameter = 50, largeBundleDiameter = 60;

        /// <summary>
        /// Preset mandrel widths, each 20 units narrower than the bundle width of the same class.
        /// </summary>
        private double smallMandrelDiameter = 20, mediumMandrelDiameter = 30, largeMandrelDiameter = 40;

        /// <summary>
        /// Preset shell widths. The large one, 100, equals canvasWidth, so the widest shell's edges
        /// land exactly at x = 0 and x = 100 on a taper canvas.
        /// </summary>
        private double smallShellDiameter = 70, mediumShellDiameter = 80, largeShellDiameter = 100;

        /// <summary>
        /// Wall offset used by the taper geometry. A slanted line is inset by the full thickness at
        /// its narrower end, and both ends are inset by half of it when the shells are equal.
        /// LeftTaper, RightTaper and Iterate use it again to compute the angle and the end shift.
        /// </summary>
        private double thickness = 4;

        private double gridWidth = 100;

        /// <summary>
        /// Size of each taper canvas. x runs from 0 to canvasWidth with the centre line at 50. Each
        /// line starts at y = 0 on the upper shell's width and ends at y = canvasHeight = 20 on the
        /// lower shell's width, matching the 20-unit taper rows.
        /// </summary>
        private double canvasHeight = 20, canvasWidth = 100;

        /// <summary>
        /// Stream count last read by PlaceStreams, which also uses it as the upper bound of its
        /// loop over streams.
        /// </summary>
        int numStreams = 1;

        /// <summary>
        /// InitializeComponent has to run first, because it creates the named elements every later
        /// call writes to. The Exchanger field gets its own instance so the drawing code has an
        /// object to read before any binding arrives. ApplyStreams is not called here, so labels
        /// and arrows keep their initial state until the first refresh.
        /// </summary>
        public CoilWoundStreamDiagramControl()
        {
            InitializeComponent();

            Exchanger = new Exchanger();
            SetDefaultDimensions();
            FixTaperCoordinates();
            ApplyChanges();
        }

        #region Set Default Dimensions
        /// <summary>
        /// Startup presets: widths and heights grow from small at the top to large at the bottom,
        /// and both middle mandrels take the medium width, like bundle two. The method only writes
        /// fields; nothing on screen changes until FixTaperCoordinates and ApplyChanges run.
        /// </summary>
        private void SetDefaultDimensions()
        {
            this.bundleOneHeight = this.smallBundleHeight;
            this.bundleTwoHeight = this.mediumBundleHeight;
            this.bundleThreeHeight = this.largeBundleHeight;

            this.bundleOneDiameter = this.smallBundleDiameter;
            this.bundleTwoDiameter = this.mediumBundleDiameter;
            this.bundleThreeDiameter = this.largeBundleDiameter;

            this.mandrelOneDiameter = this.smallMandrelDiameter;
            this.mandrelTwoDiameter = this.mediumMandrelDiameter;
            this.mandrelThreeDiameter = this.mediumMandrelDiameter;
            this.mandrelFourDiameter = this.largeMandrelDiameter;

            this.shellOneDiameter = this.smallShellDiameter;
            this.shellTwoDiameter = this.mediumShellDiameter;
            this.shellThreeDiameter = this.largeShellDiameter;
        }
        #endregion Set Default Dimensions

        #region Fix Tapers
        /// <summary>
        /// Fixes the taper line coordinates between the bundles
        /// </summary>
        private void FixTaperCoordinates()
        {
            // Both joints read the shell fields, so one of the methods that set the presets must
            // have run first.
            FixTopBundleTaper(this.bundleOneDiameter, this.bundleTwoDiameter);

            // The bottom taper is computed even for one or two bundles. Its canvas is then
            // collapsed by ApplyChanges, so older level-three values only shape a hidden line.
            FixBottomBundleTaper(this.bundleTwoDiameter, this.bundleThreeDiameter);
        }

        /// <summary>
        /// Fixes the taper coordinates for the top bundle and its mandrels
        /// </summary>
        private void FixTopBundleTaper(double bundleonediameter, double bundletwodiameter)
        {
            // Three cases, decided by which level is wider. Each case builds a left and a right
            // line from the shell edges at canvasWidth / 2 minus or plus diameter / 2, and insets
            // the narrower end by thickness. A line whose x falls as y grows is passed to
            // LeftTaper; one whose x rises goes to RightTaper.
            if (bundleonediameter > bundletwodiameter)
            {
                // Upper wider, for example large over medium (shells 100 and 80): the left line
                // starts at the edge x1 = 50 - 50 = 0 and ends at x2 = 50 - 40 + 4 = 14, running
                // down and to the right.
                double x1 = 0, y1 = 0, x2 = 0, y2 = 0;


                x1 = this.canvasWidth / 2 - this.shellOneDiameter / 2;
                y1 = 0;
                x2 = this.canvasWidth / 2 - this.shellTwoDiameter / 2 + this.thickness;
                y2 = this.canvasHeight;

                // This line slopes down to the right, so it goes to RightTaper. RightTaper
                // rewrites all four coordinates through ref, and y1 and y2 end up just outside 0
                // and canvasHeight.
                RightTaper(ref x1, ref x2, ref y1, ref y2);

                this.TopLeftLine.X1 = x1;
                this.TopLeftLine.X2 = x2;
                this.TopLeftLine.Y1 = y1;
                this.TopLeftLine.Y2 = y2;


                // Mirror of the left line about x = 50. With the same shells, x1 = 100 and x2 = 50
                // + 40 - 4 = 86, a line sloping down to the left, so it goes to LeftTaper.
                x1 = this.canvasWidth / 2 + this.shellOneDiameter / 2;
                y1 = 0;
                x2= this.canvasWidth / 2 + this.shellTwoDiameter / 2 - this.thickness;
                y2 = this.canvasHeight;

                LeftTaper(ref x1, ref x2, ref y1, ref y2);

                this.TopRightLine.X1 = x1;
                this.TopRightLine.X2 = x2;
                this.TopRightLine.Y1 = y1;
                this.TopRightLine.Y2 = y2;
                
            }
            else if (bundleonediameter < bundletwodiameter)
            {
                // Upper narrower, as with the startup presets (shells 70 over 80). The inset moves
                // to the top end: x1 = 50 - 35 + 4 = 19 and x2 = 50 - 40 = 10.
                double x1 = 0, y1 = 0, x2 = 0, y2 = 0;


                x1 = this.canvasWidth / 2 - this.shellOneDiameter / 2 + this.thickness;
                y1 = 0;
                x2= this.canvasWidth / 2 - this.shellTwoDiameter / 2;
                y2 = this.canvasHeight;

                // This line slopes down to the left, so it goes to LeftTaper. Iterate returns
                // theta ≈ 0.2345, and the ends become about (17.05, -0.47) and (11.95, 20.47).
                LeftTaper(ref x1, ref x2, ref y1, ref y2);

                this.TopLeftLine.X1 = x1;
                this.TopLeftLine.X2 = x2;
                this.TopLeftLine.Y1 = y1;
                this.TopLeftLine.Y2 = y2;


                // Right side, mirrored: x1 = 50 + 35 - 4 = 81 and x2 = 90, sloping down to the
                // right. RightTaper finds the same angle and gives about (82.95, -0.47) and
                // (88.05, 20.47), the mirror image of the left line.
                x1 = this.canvasWidth / 2 + this.shellOneDiameter / 2 - this.thickness;
                y1 = 0;
                x2 = this.canvasWidth / 2 + this.shellTwoDiameter / 2;
                y2 = this.canvasHeight;

                RightTaper(ref x1, ref x2, ref y1, ref y2);

                this.TopRightLine.X1 = x1;
                this.TopRightLine.X2 = x2;
                this.TopRightLine.Y1 = y1;
                this.TopRightLine.Y2 = y2;
            }
            else if (bundleonediameter == bundletwodiameter)
            {
                // Equal bundles mean equal shell classes, so the walls line up. Each line is
                // vertical, is only moved inward by half the thickness, and skips the angle step.
                // For two medium shells the lines sit at x = 50 - 40 + 2 = 12 and x = 88.
                double x1 = 0, y1 = 0, x2 = 0, y2 = 0;

                x1 = this.canvasWidth / 2 - this.shellOneDiameter / 2 + this.thickness / 2;
                y1 = 0;
                x2 = this.canvasWidth / 2 - this.shellTwoDiameter / 2 + this.thickness / 2;
                y2 = this.canvasHeight;

                this.TopLeftLine.X1 = x1;
                this.TopLeftLine.X2 = x2;
                this.TopLeftLine.Y1 = y1;
                this.TopLeftLine.Y2 = y2;


                x1 = this.canvasWidth / 2 + this.shellOneDiameter / 2 - this.thickness / 2;
                y1 = 0;
                x2 = this.canvasWidth / 2 + this.shellTwoDiameter / 2 - this.thickness / 2;
                y2 = this.canvasHeight;

                this.TopRightLine.X1 = x1;
                this.TopRightLine.X2 = x2;
                this.TopRightLine.Y1 = y1;
                this.TopRightLine.Y2 = y2;
            }
        }

        /// <summary>
        /// Fixes the taper coordinates for the bottom bundle and its mandrels
        /// </summary>
        private void FixBottomBundleTaper(double bundletwodiameter, double bundlethreediameter)
        {
            // Same three cases and geometry as FixTopBundleTaper, one level lower. Shell two gives
            // the edge at y = 0 and shell three the edge at y = canvasHeight, and the results go
            // to BottomLeftLine and BottomRightLine.
            if (bundletwodiameter > bundlethreediameter)
            {
                double x1 = 0, y1 = 0, x2 = 0, y2 = 0;

                // Middle wider than bottom, for example 80 over 70: the left line runs from x1 =
                // 50 - 40 = 10 to x2 = 50 - 35 + 4 = 19, down and to the right, so it goes to
                // RightTaper.
                x1 = this.canvasWidth / 2 - this.shellTwoDiameter / 2;
                y1 = 0;
                x2 = this.canvasWidth / 2 - this.shellThreeDiameter / 2 + this.thickness;
                y2 = this.canvasHeight;

                RightTaper(ref x1, ref x2, ref y1, ref y2);

                this.BottomLeftLine.X1 = x1;
                this.BottomLeftLine.X2 = x2;
                this.BottomLeftLine.Y1 = y1;
                this.BottomLeftLine.Y2 = y2;


                x1 = this.canvasWidth / 2 + this.shellTwoDiameter / 2;
                y1 = 0;
                x2 = this.canvasWidth / 2 + this.shellThreeDiameter / 2 - this.thickness;
                y2 = this.canvasHeight;

                LeftTaper(ref x1, ref x2, ref y1, ref y2);

                this.BottomRightLine.X1 = x1;
                this.BottomRightLine.X2 = x2;
                this.BottomRightLine.Y1 = y1;
                this.BottomRightLine.Y2 = y2;
            }
            else if (bundletwodiameter < bundlethreediameter)
            {

                double x1 = 0, y1 = 0, x2 = 0, y2 = 0;

                // Middle narrower than bottom, as at startup (80 over 100): x1 = 50 - 40 + 4 = 14
                // and x2 = 50 - 50 = 0. The line slopes down to the left, so it goes to LeftTaper,
                // and Iterate works with a width of |14 - 0 - 4| = 10, giving theta ≈ 0.43.
                x1 = this.canvasWidth / 2 - this.shellTwoDiameter / 2 + this.thickness;
                y1 = 0;
                x2 = this.canvasWidth / 2 - this.shellThreeDiameter / 2;
                y2 = this.canvasHeight;

                LeftTaper(ref x1, ref x2, ref y1, ref y2);

                this.BottomLeftLine.X1 = x1;
                this.BottomLeftLine.X2 = x2;
                this.BottomLeftLine.Y1 = y1;
                this.BottomLeftLine.Y2 = y2;


                x1 = this.canvasWidth / 2 + this.shellTwoDiameter / 2 - this.thickness;
                y1 = 0;
                x2 = this.canvasWidth / 2 + this.shellThreeDiameter / 2;
                y2 = this.canvasHeight;

                RightTaper(ref x1, ref x2, ref y1, ref y2);

                this.BottomRightLine.X1 = x1;
                this.BottomRightLine.X2 = x2;
                this.BottomRightLine.Y1 = y1;
                this.BottomRightLine.Y2 = y2;
            }
            else if (bundletwodiameter == bundlethreediameter)
            {
                // Equal middle and bottom shells give vertical lines half a thickness inside the
                // shared wall, for example x = 12 and x = 88 for two medium shells.
                double x1 = 0, y1 = 0, x2 = 0, y2 = 0;

                x1 = this.canvasWidth / 2 - this.shellTwoDiameter / 2 + this.thickness / 2;
                y1 = 0;
                x2 = this.canvasWidth / 2 - this.shellThreeDiameter / 2 + this.thickness / 2;
                y2 = this.canvasHeight;

                this.BottomLeftLine.X1 = x1;
                this.BottomLeftLine.X2 = x2;
                this.BottomLeftLine.Y1 = y1;
                this.BottomLeftLine.Y2 = y2;


                x1 = this.canvasWidth / 2 + this.shellTwoDiameter / 2 - this.thickness / 2;
                y1 = 0;
                x2 = this.canvasWidth / 2 + this.shellThreeDiameter / 2 - this.thickness / 2;
                y2 = this.canvasHeight;

                this.BottomRightLine.X1 = x1;
                this.BottomRightLine.X2 = x2;
                this.BottomRightLine.Y1 = y1;
                this.BottomRightLine.Y2 = y2;
            }
        }

        /// <summary>
        /// Computes the coordinates of the 2 points for the taper lines of the left taper
        /// </summary>
        private void LeftTaper(ref double x1, ref double x2, ref double y1, ref double y2)
        {
            // Points are passed in their given order. For a line sloping down to the left, x1 - x2
            // is the positive horizontal run, and Iterate uses that run less thickness as its
            // width. Example: (19, 0) to (10, 20) gives height 20, width 5 and theta ≈ 0.2345 rad.
            double theta = Iterate(x1, y1, x2, y2);

            // Half the thickness is split along the direction at angle theta, with y growing
            // downward as usual on a WPF canvas. For theta ≈ 0.2345 that is about 0.465 vertically
            // and 1.945 horizontally.
            double y = (thickness / 2) * Math.Sin(theta);
            double x = (thickness / 2) * Math.Cos(theta);


            // For the angles these shapes produce, the start point moves left and up and the end
            // point moves right and down. The two ends move apart by a full thickness along that
            // direction, so y1 goes slightly negative and y2 slightly past canvasHeight.
            x1 = x1 - x;
            y1 = y1 - y;
            x2 = x2 + x;
            y2 = y2 + y;
        }

        /// <summary>
        /// Computes the coordinates of the 2 points for the taper lines of the right taper
        /// </summary>
        private void RightTaper(ref double x1, ref double x2, ref double y1, ref double y2)
        {
            // The points are passed swapped, so for a line sloping down to the right Iterate still
            // sees the positive run x2 - x1. Mirrored shells therefore get exactly the same theta
            // as the matching LeftTaper case.
            double theta = Iterate(x2, y2, x1, y1);

            double y = (thickness / 2) * Math.Sin(theta);
            double x = (thickness / 2) * Math.Cos(theta);

            // Mirror of LeftTaper's shift: the start point moves right and up and the end point
            // left and down. The two lines of one joint stay symmetric about x = 50, as in 17.05
            // against 82.95.
            x1 = x1 + x;
            y1 = y1 - y;
            x2 = x2 - x;
            y2 = y2 + y;
        }

        /// <summary>
        /// Uses Newton's Method to solve for A in the following equation
        /// arctan ( (h+tsinA) / w ) = (pi/2) - A
        /// f(A) = arctan ( (h+tsinA) / w ) - (pi/2) + A
        /// </summary>
        private double Iterate(double x1, double y1, double x2, double y2)
        {
            // Starts from pi/4 and runs at most 100 steps, stopping early once two successive
            // estimates differ by less than 0.001. The last estimate is returned either way. For
            // height 20 and width 5 it settles near 0.2345 rad; for width 10, near 0.43.
            double theta, yval, xval;

            // set initial guess
            theta = Math.PI / 4;

            double step = .001; // a very small number used in the derivative
            int i; // counter
            // iterate the formula 
            // theta k+1 = theta k - f(theta k) / f'(theta k)
            for (i = 0; i < 100; i++)
            {
                double temp = theta; // hold the theta from the previous iteration

                // yval and xval stay the same on every step. For the startup top taper, yval = |20
                // - 0| = 20 and xval = |19 - 10 - 4| = 5, which is half the 10-unit gap between
                // shell widths 70 and 80.
                yval = Math.Abs(y2 - y1);
                xval = Math.Abs(x1 - x2 - this.thickness);
                double thick = Math.Abs(this.thickness);

                // The derivative is taken by a forward difference with step (0.001), so f
                // is called twice per step for the slope and once more for the update.
                double fprime = ((f(theta + step, yval, xval, thick) - f(theta, yval, xval, thick)) / step);

                // Newton update using the slope estimated above. For angles between 0 and pi/2, f
                // rises with its argument, since its last term alone adds one per radian, so each
                // step moves against the sign of f.
                theta = theta - (f(theta, yval, xval, thick) / fprime);

                // stop if the value converges
                if (Math.Abs(temp - theta) < .001)
                    i = 100;

            }

            return theta;
        }

        /// <summary>
        /// arctan ( (h+tsinA) / w ) - (pi/2) + A
        /// </summary>
        private double f(double a, double height, double width, double thick)
        {
            // Residual of the angle equation. It is zero when arctan((height + thick * sin a) /
            // width) equals pi/2 - a, and Math.Atan keeps the first term between -pi/2 and pi/2.
            return (Math.Atan((height + thick * Math.Sin(a)) / width) - Math.PI / 2 + a);
        }

        #endregion Fix Tapers

        /// <summary>
        /// Changes the height, diameter of grid objects. Collapses them if needed
        /// </summary>
        private void ApplyChanges()
        {
            // Rectangles take the bundle widths and heights, and topBundle, middleBundle and
            // bottomBundle take the shell widths. All three levels are sized whatever the bundle
            // count; unused levels are collapsed further down.
            this.topRectangle.Width = this.bundleOneDiameter;
            this.middleRectangle.Width = this.bundleTwoDiameter;
            this.bottomRectangle.Width = this.bundleThreeDiameter;

            this.topRectangle.Height = this.bundleOneHeight;
            this.middleRectangle.Height = this.bundleTwoHeight;
            this.bottomRectangle.Height = this.bundleThreeHeight;

            this.topBundle.Width = this.shellOneDiameter;
            this.middleBundle.Width = this.shellTwoDiameter;
            this.bottomBundle.Width = this.shellThreeDiameter;

            // Only these four values depend on the bundle count. firstDiameter and thirdDiameter
            // size the top and bottom end caps, and zeroDiameter and fourthDiameter size the end
            // mandrels. The caps keep 0 when the count is not 1, 2 or 3.
            double firstDiameter = 0, thirdDiameter = 0, zeroDiameter = 0, fourthDiameter = 0;

            // Visibility and row heights are reset before the branches, because an earlier call
            // may have collapsed levels the current count needs again. Without this, a diagram
            // that went from one bundle to three would still show one.
            ShowAllBundles();
            
            // Three bundles: the end caps and end mandrels take the first and last levels.
            if (this.Exchanger.NumberOfBundles == 3)
            {
                firstDiameter = shellOneDiameter;
                thirdDiameter = shellThreeDiameter;
                zeroDiameter = mandrelOneDiameter;
                fourthDiameter = mandrelFourDiameter;
            }
            else if (this.Exchanger.NumberOfBundles == 2)
            {
                // Two bundles: the bottom cap takes shell two, and the last mandrel takes
                // mandrelThree, which carries bundle two's size class.
                firstDiameter = shellOneDiameter;
                thirdDiameter = shellTwoDiameter;
                zeroDiameter = mandrelOneDiameter;
                fourthDiameter = mandrelThreeDiameter;

                CollapseBottomBundle();
            }
            else if (this.Exchanger.NumberOfBundles == 1)
            {
                // One bundle: both caps and both end mandrels take level one's sizes.
                firstDiameter = shellOneDiameter;
                thirdDiameter = shellOneDiameter;
                zeroDiameter = mandrelOneDiameter;
                fourthDiameter = mandrelOneDiameter;

                CollapseBottomBundle();
                CollapseMiddleBundle();
            }
            else
            {
                // Any other count, including 0, negative values or more than three: every level is
                // collapsed, the caps keep size 0, and both end mandrels get width 0.
                zeroDiameter = 0;
                fourthDiameter = 0;

                CollapseBottomBundle();
                CollapseMiddleBundle();
                CollapseTopBundle();
            }

            // Each end cap is a border half as tall as it is wide, and its ellipse is pulled down
            // by that height through a negative bottom margin. A large top shell gives a 100 x 50
            // border and a margin of -50.
            this.topBorder.Height = firstDiameter / 2;
            this.topBorder.Width = firstDiameter;
            this.topEllipse.Margin = new Thickness(0, 0, 0, -1 * this.topBorder.Height);

            // The bottom cap mirrors the top: the ellipse is pulled up through a negative top
            // margin, for example -40 for a medium shell 80 wide.
            this.bottomBorder.Height = thirdDiameter / 2;
            this.bottomBorder.Width = thirdDiameter;
            this.bottomEllipse.Margin = new Thickness(0, -1 * this.bottomBorder.Height, 0, 0);

            // lastMandrel takes the count-dependent width chosen above, while the four inner
            // mandrels below always take their own fields. Those on collapsed levels are hidden,
            // so their widths don't show.
            this.lastMandrel.Width = fourthDiameter;

            this.firstMandrel.Width = mandrelOneDiameter;
            this.secondMandrel.Width = mandrelTwoDiameter;
            this.thirdMandrel.Width = mandrelThreeDiameter;
            this.fourthMandrel.Width = mandrelFourDiameter;

            this.zeroMandrel.Width = zeroDiameter;
        }

        #region Collapse Bundles
        /// <summary>
        /// Hides level one and its two end mandrels and zeroes row 0 in the three grids whose rows
        /// are named Row, SSRow and TSRow. SS and TS are the prefixes the shell-side and tube-side
        /// arrows also use. It is only called together with the other two collapses, when no level
        /// remains.
        /// </summary>
        private void CollapseTopBundle()
        {
            this.topBundle.Visibility = Visibility.Collapsed;
            this.zeroMandrel.Visibility = Visibility.Collapsed;
            this.lastMandrel.Visibility = Visibility.Collapsed;

            this.Row0.Height = new GridLength(0);
            this.SSRow0.Height = new GridLength(0);
            this.TSRow0.Height = new GridLength(0);
        }

        /// <summary>
        /// Hides level two, the taper canvas above it and the first and second mandrels, and zeroes
        /// rows 1 and 2 (top taper and bundle two) in all three grids. Called for one bundle or
        /// none.
        /// </summary>
        private void CollapseMiddleBundle()
        {
            this.middleBundle.Visibility = Visibility.Collapsed;
            this.TopBundleTaperCanvas.Visibility = Visibility.Collapsed;
            this.firstMandrel.Visibility = Visibility.Collapsed;
            this.secondMandrel.Visibility = Visibility.Collapsed;

            this.Row1.Height = new GridLength(0);
            this.Row2.Height = new GridLength(0);
            this.SSRow1.Height = new GridLength(0);
            this.SSRow2.Height = new GridLength(0);
            this.TSRow1.Height = new GridLength(0);
            this.TSRow2.Height = new GridLength(0);
        }

        /// <summary>
        /// Same for level three: its taper canvas, the third and fourth mandrels, and rows 3 and 4.
        /// ApplyChanges calls it for every count other than three.
        /// </summary>
        private void CollapseBottomBundle()
        {
            this.bottomBundle.Visibility = Visibility.Collapsed;
            this.BottomBundleTaperCanvas.Visibility = Visibility.Collapsed;
            this.thirdMandrel.Visibility = Visibility.Collapsed;
            this.fourthMandrel.Visibility = Visibility.Collapsed;

            this.Row3.Height = new GridLength(0);
            this.Row4.Height = new GridLength(0);
            this.SSRow3.Height = new GridLength(0);
            this.SSRow4.Height = new GridLength(0);
            this.TSRow3.Height = new GridLength(0);
            this.TSRow4.Height = new GridLength(0);
        }
        #endregion Collapse Bundles

        #region Show All Bundles
        /// <summary>
        /// Makes sure all components are showing. Needed because ApplyChanges collapses unneccessary components
        /// </summary>
        private void ShowAllBundles()
        {
            // Undoes every collapse: all eleven elements that the three Collapse methods hide are
            // made visible again.
            topBundle.Visibility = Visibility.Visible;
            zeroMandrel.Visibility = Visibility.Visible;
            lastMandrel.Visibility = Visibility.Visible;
            middleBundle.Visibility = Visibility.Visible;
            TopBundleTaperCanvas.Visibility = Visibility.Visible;
            firstMandrel.Visibility = Visibility.Visible;
            secondMandrel.Visibility = Visibility.Visible;
            bottomBundle.Visibility = Visibility.Visible;
            BottomBundleTaperCanvas.Visibility = Visibility.Visible;
            thirdMandrel.Visibility = Visibility.Visible;
            fourthMandrel.Visibility = Visibility.Visible;

            // Row heights alternate 80 for bundle levels and 20 for taper rows. 80 equals
            // largeBundleHeight and 20 equals canvasHeight, so changing a preset or the canvas
            // size means changing these numbers to match.
            Row0.Height = new GridLength(80);
            Row1.Height = new GridLength(20);
            Row2.Height = new GridLength(80);
            Row3.Height = new GridLength(20);
            Row4.Height = new GridLength(80);

            // The same five heights are set for the SS and TS grids so that their rows line up
            // with the diagram's rows.
            SSRow0.Height = new GridLength(80);
            SSRow1.Height = new GridLength(20);
            SSRow2.Height = new GridLength(80);
            SSRow3.Height = new GridLength(20);
            SSRow4.Height = new GridLength(80);

            TSRow0.Height = new GridLength(80);
            TSRow1.Height = new GridLength(20);
            TSRow2.Height = new GridLength(80);
            TSRow3.Height = new GridLength(20);
            TSRow4.Height = new GridLength(80);
        }
        #endregion Show All Bundles

        #region Refresh User Control
        /// <summary>
        /// Public entry point for a redraw. It updates the preset fields at once, then queues the
        /// geometry, visibility and label work on the control's dispatcher, so that work runs later
        /// on the UI thread, after this method has returned. The queued delegate reads the fields
        /// when it runs, so several quick refreshes all draw the latest values.
        /// </summary>
        public void RefreshUserControl()
        {
            UpdateBundleDimensions();

            // With no bundles, the levels are collapsed at once so the old diagram doesn't linger
            // until the queued work runs. The queued ApplyChanges then collapses them again
            // through its fallback branch.
            if (this.Exchanger.NumberOfBundles == 0)
            {
                CollapseTopBundle();
                CollapseMiddleBundle();
                CollapseBottomBundle();
            }

            // ApplyStreams only fills labels from the stream lists already on each bundle; nothing
            // in this path rebuilds those lists.
            this.Dispatcher.BeginInvoke(new Action(delegate {
                FixTaperCoordinates();
                ApplyChanges();
                ApplyStreams();
            }));
        }
        #endregion Refresh User Control


        #region How to Get Inputs
        /// <summary>
        /// Host handle that GetBundleDimensions and PlaceStreams read their inputs from and that
        /// CleanUp detaches from. Both readers dereference it, so it must be set before either of
        /// them runs.
        /// </summary>
        ATVInterfacesVB.IATVApp app;
        /// <summary>
        /// The exchanger that every drawing method reads. It is public and kept separate from
        /// MyExchanger, so assigning it directly does not redraw anything until RefreshUserControl
        /// is called.
        /// </summary>
        public Exchanger Exchanger;

        /// <summary>
        /// For SolsTiCe
        /// </summary>
        public void SetApp(ATVInterfacesVB.IATVApp Iapp)
        {
            // Builds a view model over the host application and makes it this control's
            // DataContext, which child elements inherit unless they set their own.
            CoilWoundDiagramViewModel diagram = new CoilWoundDiagramViewModel(Iapp);

            this.DataContext = diagram;
            // Binds MyExchanger to the MyExchanger path of that view model, so each exchanger the
            // view model publishes reaches MyExchangerChanged and redraws the diagram.
            this.SetBinding(MyExchangerProperty, "MyExchanger");
        }

        /// <summary>
        /// For SolsTiCe
        /// </summary>
        private void app_DataChecked()
        {
            // Handler for the host's DataChecked event. Each notification redraws from the current
            // Exchanger field; it does not reread host values.
            RefreshUserControl();
        }

        /// <summary>
        /// Detaches from the host by unsubscribing the DataChecked handler and dropping the
        /// reference. A repeated call, or one made before any host was stored, stops at the null
        /// check and does nothing.
        /// </summary>
        public void CleanUp()
        {
            if (app == null) return;

            app.DataChecked -= this.app_DataChecked;

            app = null;
        }

        /// <summary>
        /// For SolsTiCe. Sets the diameters, heights, types to fit the inputs
        /// </summary>
        private void GetBundleDimensions()
        {
            int numberOfBundles = 0;
            // Convert.ToInt32 throws on text that is not an integer, so malformed host data stops
            // the method here, before any field changes.
            numberOfBundles = System.Convert.ToInt32(app.GetScalar("MCHE_NumShells").szValue);

            if (numberOfBundles == 3)
            {
                // Shell diameters come from the ShellDiameterInt array at indices 1 to 3. The
                // branches copy those of UpdateBundleDimensions, but they compare these host shell
                // diameters instead of the exchanger's bundle diameters.
                double firstShell = 0, secondShell = 0, thirdShell = 0;

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("ShellDiameterInt").get_szValues(1), ref firstShell);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("ShellDiameterInt").get_szValues(2), ref secondShell);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("ShellDiameterInt").get_szValues(3), ref thirdShell);

                // Strictly descending values map by rank: large, medium and small from top to
                // bottom.
                if (firstShell > secondShell && secondShell > thirdShell)
                {
                    this.bundleOneHeight = this.largeBundleHeight;
                    this.bundleOneDiameter = this.largeBundleDiameter;
                    this.shellOneDiameter = this.largeShellDiameter;
                    this.mandrelOneDiameter = this.largeMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;

                    this.bundleThreeHeight = this.smallBundleHeight;
                    this.bundleThreeDiameter = this.smallBundleDiameter;
                    this.shellThreeDiameter = this.smallShellDiameter;
                    this.mandrelFourDiameter = this.smallMandrelDiameter;
                }
                else if (firstShell > thirdShell && thirdShell > secondShell)
                {
                    this.bundleOneHeight = this.largeBundleHeight;
                    this.bundleOneDiameter = this.largeBundleDiameter;
                    this.shellOneDiameter = this.largeShellDiameter;
                    this.mandrelOneDiameter = this.largeMandrelDiameter;

                    this.bundleTwoHeight = this.smallBundleHeight;
                    this.bundleTwoDiameter = this.smallBundleDiameter;
                    this.shellTwoDiameter = this.smallShellDiameter;
                    this.mandrelTwoDiameter = this.smallMandrelDiameter;
                    this.mandrelThreeDiameter = this.smallMandrelDiameter;

                    this.bundleThreeHeight = this.mediumBundleHeight;
                    this.bundleThreeDiameter = this.mediumBundleDiameter;
                    this.shellThreeDiameter = this.mediumShellDiameter;
                    this.mandrelFourDiameter = this.mediumMandrelDiameter;
                }
                else if (firstShell > secondShell && secondShell == thirdShell)
                {
                    // With a tie, only the large and medium classes are used: the higher value or
                    // tied pair gets large and the lower gets medium. Here the top is large and
                    // the tied lower pair is medium.
                    this.bundleOneHeight = this.largeBundleHeight;
                    this.bundleOneDiameter = this.largeBundleDiameter;
                    this.shellOneDiameter = this.largeShellDiameter;
                    this.mandrelOneDiameter = this.largeMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;

                    this.bundleThreeHeight = this.mediumBundleHeight;
                    this.bundleThreeDiameter = this.mediumBundleDiameter;
                    this.shellThreeDiameter = this.mediumShellDiameter;
                    this.mandrelFourDiameter = this.mediumMandrelDiameter;
                }
                else if (firstShell == secondShell && secondShell > thirdShell)
                {
                    this.bundleOneHeight = this.largeBundleHeight;
                    this.bundleOneDiameter = this.largeBundleDiameter;
                    this.shellOneDiameter = this.largeShellDiameter;
                    this.mandrelOneDiameter = this.largeMandrelDiameter;

                    this.bundleTwoHeight = this.largeBundleHeight;
                    this.bundleTwoDiameter = this.largeBundleDiameter;
                    this.shellTwoDiameter = this.largeShellDiameter;
                    this.mandrelTwoDiameter = this.largeMandrelDiameter;
                    this.mandrelThreeDiameter = this.largeMandrelDiameter;

                    this.bundleThreeHeight = this.mediumBundleHeight;
                    this.bundleThreeDiameter = this.mediumBundleDiameter;
                    this.shellThreeDiameter = this.mediumShellDiameter;
                    this.mandrelFourDiameter = this.mediumMandrelDiameter;
                }
                else if (firstShell == thirdShell && secondShell < thirdShell)
                {
                    this.bundleOneHeight = this.largeBundleHeight;
                    this.bundleOneDiameter = this.largeBundleDiameter;
                    this.shellOneDiameter = this.largeShellDiameter;
                    this.mandrelOneDiameter = this.largeMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;

                    this.bundleThreeHeight = this.largeBundleHeight;
                    this.bundleThreeDiameter = this.largeBundleDiameter;
                    this.shellThreeDiameter = this.largeShellDiameter;
                    this.mandrelFourDiameter = this.largeMandrelDiameter;
                }
                else if (secondShell > firstShell && firstShell > thirdShell)
                {
                    this.bundleOneHeight = this.mediumBundleHeight;
                    this.bundleOneDiameter = this.mediumBundleDiameter;
                    this.shellOneDiameter = this.mediumShellDiameter;
                    this.mandrelOneDiameter = this.mediumMandrelDiameter;

                    this.bundleTwoHeight = this.largeBundleHeight;
                    this.bundleTwoDiameter = this.largeBundleDiameter;
                    this.shellTwoDiameter = this.largeShellDiameter;
                    this.mandrelTwoDiameter = this.largeMandrelDiameter;
                    this.mandrelThreeDiameter = this.largeMandrelDiameter;

                    this.bundleThreeHeight = this.smallBundleHeight;
                    this.bundleThreeDiameter = this.smallBundleDiameter;
                    this.shellThreeDiameter = this.smallShellDiameter;
                    this.mandrelFourDiameter = this.smallMandrelDiameter;
                }
                else if (firstShell < secondShell && secondShell == thirdShell)
                {
                    this.bundleOneHeight = this.mediumBundleHeight;
                    this.bundleOneDiameter = this.mediumBundleDiameter;
                    this.shellOneDiameter = this.mediumShellDiameter;
                    this.mandrelOneDiameter = this.mediumMandrelDiameter;

                    this.bundleTwoHeight = this.largeBundleHeight;
                    this.bundleTwoDiameter = this.largeBundleDiameter;
                    this.shellTwoDiameter = this.largeShellDiameter;
                    this.mandrelTwoDiameter = this.largeMandrelDiameter;
                    this.mandrelThreeDiameter = this.largeMandrelDiameter;

                    this.bundleThreeHeight = this.largeBundleHeight;
                    this.bundleThreeDiameter = this.largeBundleDiameter;
                    this.shellThreeDiameter = this.largeShellDiameter;
                    this.mandrelFourDiameter = this.largeMandrelDiameter;
                }
                else if (firstShell == secondShell && secondShell < thirdShell)
                {
                    this.bundleOneHeight = this.mediumBundleHeight;
                    this.bundleOneDiameter = this.mediumBundleDiameter;
                    this.shellOneDiameter = this.mediumShellDiameter;
                    this.mandrelOneDiameter = this.mediumMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;

                    this.bundleThreeHeight = this.largeBundleHeight;
                    this.bundleThreeDiameter = this.largeBundleDiameter;
                    this.shellThreeDiameter = this.largeShellDiameter;
                    this.mandrelFourDiameter = this.largeMandrelDiameter;
                }
                else if (firstShell > secondShell && firstShell < thirdShell)
                {
                    this.bundleOneHeight = this.mediumBundleHeight;
                    this.bundleOneDiameter = this.mediumBundleDiameter;
                    this.shellOneDiameter = this.mediumShellDiameter;
                    this.mandrelOneDiameter = this.mediumMandrelDiameter;

                    this.bundleTwoHeight = this.smallBundleHeight;
                    this.bundleTwoDiameter = this.smallBundleDiameter;
                    this.shellTwoDiameter = this.smallShellDiameter;
                    this.mandrelTwoDiameter = this.smallMandrelDiameter;
                    this.mandrelThreeDiameter = this.smallMandrelDiameter;

                    this.bundleThreeHeight = this.largeBundleHeight;
                    this.bundleThreeDiameter = this.largeBundleDiameter;
                    this.shellThreeDiameter = this.largeShellDiameter;
                    this.mandrelFourDiameter = this.largeMandrelDiameter;
                }
                else if (firstShell == secondShell && secondShell == thirdShell)
                {
                    // All three equal: every level gets medium.
                    this.bundleOneHeight = this.mediumBundleHeight;
                    this.bundleOneDiameter = this.mediumBundleDiameter;
                    this.shellOneDiameter = this.mediumShellDiameter;
                    this.mandrelOneDiameter = this.mediumMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;

                    this.bundleThreeHeight = this.mediumBundleHeight;
                    this.bundleThreeDiameter = this.mediumBundleDiameter;
                    this.shellThreeDiameter = this.mediumShellDiameter;
                    this.mandrelFourDiameter = this.mediumMandrelDiameter;
                }
                else if (firstShell < secondShell && secondShell < thirdShell)
                {
                    this.bundleOneHeight = this.smallBundleHeight;
                    this.bundleOneDiameter = this.smallBundleDiameter;
                    this.shellOneDiameter = this.smallShellDiameter;
                    this.mandrelOneDiameter = this.smallMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;

                    this.bundleThreeHeight = this.largeBundleHeight;
                    this.bundleThreeDiameter = this.largeBundleDiameter;
                    this.shellThreeDiameter = this.largeShellDiameter;
                    this.mandrelFourDiameter = this.largeMandrelDiameter;
                }
                else if (secondShell > thirdShell && thirdShell > firstShell)
                {
                    this.bundleOneHeight = this.smallBundleHeight;
                    this.bundleOneDiameter = this.smallBundleDiameter;
                    this.shellOneDiameter = this.smallShellDiameter;
                    this.mandrelOneDiameter = this.smallMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;

                    this.bundleThreeHeight = this.largeBundleHeight;
                    this.bundleThreeDiameter = this.largeBundleDiameter;
                    this.shellThreeDiameter = this.largeShellDiameter;
                    this.mandrelFourDiameter = this.largeMandrelDiameter;
                }
            }

            else if (numberOfBundles == 2)
            {
                // Two bundles: the wider one gets large and the other medium, and equal diameters
                // both get medium. Only level one and level two fields change; level three keeps
                // its previous values.
                double firstShell = 0, secondShell = 0;

                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("ShellDiameterInt").get_szValues(1), ref firstShell);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("ShellDiameterInt").get_szValues(2), ref secondShell);


                if (firstShell > secondShell)
                {
                    this.bundleOneHeight = this.largeBundleHeight;
                    this.bundleOneDiameter = this.largeBundleDiameter;
                    this.shellOneDiameter = this.largeShellDiameter;
                    this.mandrelOneDiameter = this.largeMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;
                }
                else if (firstShell < secondShell)
                {
                    this.bundleOneHeight = this.mediumBundleHeight;
                    this.bundleOneDiameter = this.mediumBundleDiameter;
                    this.shellOneDiameter = this.mediumShellDiameter;
                    this.mandrelOneDiameter = this.mediumMandrelDiameter;

                    this.bundleTwoHeight = this.largeBundleHeight;
                    this.bundleTwoDiameter = this.largeBundleDiameter;
                    this.shellTwoDiameter = this.largeShellDiameter;
                    this.mandrelTwoDiameter = this.largeMandrelDiameter;
                    this.mandrelThreeDiameter = this.largeMandrelDiameter;
                }
                else
                {
                    this.bundleOneHeight = this.mediumBundleHeight;
                    this.bundleOneDiameter = this.mediumBundleDiameter;
                    this.shellOneDiameter = this.mediumShellDiameter;
                    this.mandrelOneDiameter = this.mediumMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;
                }
            }

            else if (numberOfBundles == 1)
            {
                // One bundle always takes the medium preset. Counts other than 1, 2 or 3 leave
                // every field unchanged.
                this.bundleOneHeight = this.mediumBundleHeight;
                this.bundleOneDiameter = this.mediumBundleDiameter;
                this.shellOneDiameter = this.mediumShellDiameter;
                this.mandrelOneDiameter = this.mediumMandrelDiameter;
            }
        }
        #endregion How to Get Inputs
        #region How to Update Bundle Visuals
        /// <summary>
        /// The main part that sets the diameters, heights, types to fit the inputs
        /// </summary>
        private void UpdateBundleDimensions()
        {
            // Only the relative order of the three diameters matters. Each bundle is given the
            // small, medium or large preset, and the real values are never drawn to scale.
            // Every ordering of the three diameters has its branch.
            if (this.Exchanger.NumberOfBundles == 3)
            {
                // Strict orders map by rank: largest diameter to large, middle to medium, smallest
                // to small. Example: bundle diameters 3, 2 and 1 from top to bottom give shell
                // widths 100, 80 and 70.
                if (this.Exchanger.bundleOne.BundleDiameter > this.Exchanger.bundleTwo.BundleDiameter
                    && this.Exchanger.bundleTwo.BundleDiameter > this.Exchanger.bundleThree.BundleDiameter)
                {
                    this.bundleOneHeight = this.largeBundleHeight;
                    this.bundleOneDiameter = this.largeBundleDiameter;
                    this.shellOneDiameter = this.largeShellDiameter;
                    this.mandrelOneDiameter = this.largeMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;

                    this.bundleThreeHeight = this.smallBundleHeight;
                    this.bundleThreeDiameter = this.smallBundleDiameter;
                    this.shellThreeDiameter = this.smallShellDiameter;
                    this.mandrelFourDiameter = this.smallMandrelDiameter;
                }
                else if (this.Exchanger.bundleOne.BundleDiameter > this.Exchanger.bundleThree.BundleDiameter
                    && this.Exchanger.bundleThree.BundleDiameter > this.Exchanger.bundleTwo.BundleDiameter)
                {
                    // Top largest, bottom in the middle, middle smallest: the middle level shrinks
                    // to small, so both joints narrow toward the centre, 100 to 70 above and 70 to
                    // 80 below.
                    this.bundleOneHeight = this.largeBundleHeight;
                    this.bundleOneDiameter = this.largeBundleDiameter;
                    this.shellOneDiameter = this.largeShellDiameter;
                    this.mandrelOneDiameter = this.largeMandrelDiameter;

                    this.bundleTwoHeight = this.smallBundleHeight;
                    this.bundleTwoDiameter = this.smallBundleDiameter;
                    this.shellTwoDiameter = this.smallShellDiameter;
                    this.mandrelTwoDiameter = this.smallMandrelDiameter;
                    this.mandrelThreeDiameter = this.smallMandrelDiameter;

                    this.bundleThreeHeight = this.mediumBundleHeight;
                    this.bundleThreeDiameter = this.mediumBundleDiameter;
                    this.shellThreeDiameter = this.mediumShellDiameter;
                    this.mandrelFourDiameter = this.mediumMandrelDiameter;
                }
                else if (this.Exchanger.bundleOne.BundleDiameter > this.Exchanger.bundleTwo.BundleDiameter
                    && this.Exchanger.bundleTwo.BundleDiameter == this.Exchanger.bundleThree.BundleDiameter)
                {
                    // With a tie, only the large and medium classes are used. The higher value,
                    // single or paired, gets large and the lower gets medium, so here the top is
                    // large and the tied lower pair is medium.
                    this.bundleOneHeight = this.largeBundleHeight;
                    this.bundleOneDiameter = this.largeBundleDiameter;
                    this.shellOneDiameter = this.largeShellDiameter;
                    this.mandrelOneDiameter = this.largeMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;

                    this.bundleThreeHeight = this.mediumBundleHeight;
                    this.bundleThreeDiameter = this.mediumBundleDiameter;
                    this.shellThreeDiameter = this.mediumShellDiameter;
                    this.mandrelFourDiameter = this.mediumMandrelDiameter;
                }
                else if (this.Exchanger.bundleOne.BundleDiameter == this.Exchanger.bundleTwo.BundleDiameter
                    && this.Exchanger.bundleTwo.BundleDiameter > this.Exchanger.bundleThree.BundleDiameter)
                {
                    // Tied upper pair above a smaller bottom: the top two levels are large, so the
                    // top joint takes the vertical-line case.
                    this.bundleOneHeight = this.largeBundleHeight;
                    this.bundleOneDiameter = this.largeBundleDiameter;
                    this.shellOneDiameter = this.largeShellDiameter;
                    this.mandrelOneDiameter = this.largeMandrelDiameter;

                    this.bundleTwoHeight = this.largeBundleHeight;
                    this.bundleTwoDiameter = this.largeBundleDiameter;
                    this.shellTwoDiameter = this.largeShellDiameter;
                    this.mandrelTwoDiameter = this.largeMandrelDiameter;
                    this.mandrelThreeDiameter = this.largeMandrelDiameter;

                    this.bundleThreeHeight = this.mediumBundleHeight;
                    this.bundleThreeDiameter = this.mediumBundleDiameter;
                    this.shellThreeDiameter = this.mediumShellDiameter;
                    this.mandrelFourDiameter = this.mediumMandrelDiameter;
                }
                else if (this.Exchanger.bundleOne.BundleDiameter == this.Exchanger.bundleThree.BundleDiameter
                    && this.Exchanger.bundleTwo.BundleDiameter < this.Exchanger.bundleThree.BundleDiameter)
                {
                    this.bundleOneHeight = this.largeBundleHeight;
                    this.bundleOneDiameter = this.largeBundleDiameter;
                    this.shellOneDiameter = this.largeShellDiameter;
                    this.mandrelOneDiameter = this.largeMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;

                    this.bundleThreeHeight = this.largeBundleHeight;
                    this.bundleThreeDiameter = this.largeBundleDiameter;
                    this.shellThreeDiameter = this.largeShellDiameter;
                    this.mandrelFourDiameter = this.largeMandrelDiameter;
                }
                else if (this.Exchanger.bundleTwo.BundleDiameter > this.Exchanger.bundleOne.BundleDiameter
                    && this.Exchanger.bundleOne.BundleDiameter > this.Exchanger.bundleThree.BundleDiameter)
                {
                    // Middle largest: it gets large and the diagram bulges at level two, with
                    // shells 80, 100 and 70.
                    this.bundleOneHeight = this.mediumBundleHeight;
                    this.bundleOneDiameter = this.mediumBundleDiameter;
                    this.shellOneDiameter = this.mediumShellDiameter;
                    this.mandrelOneDiameter = this.mediumMandrelDiameter;

                    this.bundleTwoHeight = this.largeBundleHeight;
                    this.bundleTwoDiameter = this.largeBundleDiameter;
                    this.shellTwoDiameter = this.largeShellDiameter;
                    this.mandrelTwoDiameter = this.largeMandrelDiameter;
                    this.mandrelThreeDiameter = this.largeMandrelDiameter;

                    this.bundleThreeHeight = this.smallBundleHeight;
                    this.bundleThreeDiameter = this.smallBundleDiameter;
                    this.shellThreeDiameter = this.smallShellDiameter;
                    this.mandrelFourDiameter = this.smallMandrelDiameter;
                }
                else if (this.Exchanger.bundleOne.BundleDiameter < this.Exchanger.bundleTwo.BundleDiameter
                    && this.Exchanger.bundleTwo.BundleDiameter == this.Exchanger.bundleThree.BundleDiameter)
                {
                    this.bundleOneHeight = this.mediumBundleHeight;
                    this.bundleOneDiameter = this.mediumBundleDiameter;
                    this.shellOneDiameter = this.mediumShellDiameter;
                    this.mandrelOneDiameter = this.mediumMandrelDiameter;

                    this.bundleTwoHeight = this.largeBundleHeight;
                    this.bundleTwoDiameter = this.largeBundleDiameter;
                    this.shellTwoDiameter = this.largeShellDiameter;
                    this.mandrelTwoDiameter = this.largeMandrelDiameter;
                    this.mandrelThreeDiameter = this.largeMandrelDiameter;

                    this.bundleThreeHeight = this.largeBundleHeight;
                    this.bundleThreeDiameter = this.largeBundleDiameter;
                    this.shellThreeDiameter = this.largeShellDiameter;
                    this.mandrelFourDiameter = this.largeMandrelDiameter;
                }
                else if (this.Exchanger.bundleOne.BundleDiameter == this.Exchanger.bundleTwo.BundleDiameter
                    && this.Exchanger.bundleTwo.BundleDiameter < this.Exchanger.bundleThree.BundleDiameter)
                {
                    this.bundleOneHeight = this.mediumBundleHeight;
                    this.bundleOneDiameter = this.mediumBundleDiameter;
                    this.shellOneDiameter = this.mediumShellDiameter;
                    this.mandrelOneDiameter = this.mediumMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;

                    this.bundleThreeHeight = this.largeBundleHeight;
                    this.bundleThreeDiameter = this.largeBundleDiameter;
                    this.shellThreeDiameter = this.largeShellDiameter;
                    this.mandrelFourDiameter = this.largeMandrelDiameter;
                }
                else if (this.Exchanger.bundleOne.BundleDiameter > this.Exchanger.bundleTwo.BundleDiameter
                    && this.Exchanger.bundleOne.BundleDiameter < this.Exchanger.bundleThree.BundleDiameter)
                {
                    this.bundleOneHeight = this.mediumBundleHeight;
                    this.bundleOneDiameter = this.mediumBundleDiameter;
                    this.shellOneDiameter = this.mediumShellDiameter;
                    this.mandrelOneDiameter = this.mediumMandrelDiameter;

                    this.bundleTwoHeight = this.smallBundleHeight;
                    this.bundleTwoDiameter = this.smallBundleDiameter;
                    this.shellTwoDiameter = this.smallShellDiameter;
                    this.mandrelTwoDiameter = this.smallMandrelDiameter;
                    this.mandrelThreeDiameter = this.smallMandrelDiameter;

                    this.bundleThreeHeight = this.largeBundleHeight;
                    this.bundleThreeDiameter = this.largeBundleDiameter;
                    this.shellThreeDiameter = this.largeShellDiameter;
                    this.mandrelFourDiameter = this.largeMandrelDiameter;
                }
                else if (this.Exchanger.bundleOne.BundleDiameter == this.Exchanger.bundleTwo.BundleDiameter
                    && this.Exchanger.bundleTwo.BundleDiameter == this.Exchanger.bundleThree.BundleDiameter)
                {
                    // All three equal: every level gets medium, so both joints take the
                    // equal-width case and are drawn as vertical lines at x = 12 and x = 88.
                    this.bundleOneHeight = this.mediumBundleHeight;
                    this.bundleOneDiameter = this.mediumBundleDiameter;
                    this.shellOneDiameter = this.mediumShellDiameter;
                    this.mandrelOneDiameter = this.mediumMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;

                    this.bundleThreeHeight = this.mediumBundleHeight;
                    this.bundleThreeDiameter = this.mediumBundleDiameter;
                    this.shellThreeDiameter = this.mediumShellDiameter;
                    this.mandrelFourDiameter = this.mediumMandrelDiameter;
                }
                else if (this.Exchanger.bundleOne.BundleDiameter < this.Exchanger.bundleTwo.BundleDiameter
                    && this.Exchanger.bundleTwo.BundleDiameter < this.Exchanger.bundleThree.BundleDiameter)
                {
                    // Strictly ascending gives the same sizes as SetDefaultDimensions, small at
                    // the top to large at the bottom.
                    this.bundleOneHeight = this.smallBundleHeight;
                    this.bundleOneDiameter = this.smallBundleDiameter;
                    this.shellOneDiameter = this.smallShellDiameter;
                    this.mandrelOneDiameter = this.smallMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;

                    this.bundleThreeHeight = this.largeBundleHeight;
                    this.bundleThreeDiameter = this.largeBundleDiameter;
                    this.shellThreeDiameter = this.largeShellDiameter;
                    this.mandrelFourDiameter = this.largeMandrelDiameter;
                }
                else if (this.Exchanger.bundleTwo.BundleDiameter > this.Exchanger.bundleThree.BundleDiameter
                    && this.Exchanger.bundleThree.BundleDiameter > this.Exchanger.bundleOne.BundleDiameter)
                {
                    this.bundleOneHeight = this.smallBundleHeight;
                    this.bundleOneDiameter = this.smallBundleDiameter;
                    this.shellOneDiameter = this.smallShellDiameter;
                    this.mandrelOneDiameter = this.smallMandrelDiameter;

                    this.bundleTwoHeight = this.largeBundleHeight;
                    this.bundleTwoDiameter = this.largeBundleDiameter;
                    this.shellTwoDiameter = this.largeShellDiameter;
                    this.mandrelTwoDiameter = this.largeMandrelDiameter;
                    this.mandrelThreeDiameter = this.largeMandrelDiameter;

                    this.bundleThreeHeight = this.mediumBundleHeight;
                    this.bundleThreeDiameter = this.mediumBundleDiameter;
                    this.shellThreeDiameter = this.mediumShellDiameter;
                    this.mandrelFourDiameter = this.mediumMandrelDiameter;
                }
                else if (this.Exchanger.bundleOne.BundleDiameter == this.Exchanger.bundleThree.BundleDiameter
                    && this.Exchanger.bundleTwo.BundleDiameter > this.Exchanger.bundleThree.BundleDiameter)
                {
                    this.bundleOneHeight = this.mediumBundleHeight;
                    this.bundleOneDiameter = this.mediumBundleDiameter;
                    this.shellOneDiameter = this.mediumShellDiameter;
                    this.mandrelOneDiameter = this.mediumMandrelDiameter;

                    this.bundleTwoHeight = this.largeBundleHeight;
                    this.bundleTwoDiameter = this.largeBundleDiameter;
                    this.shellTwoDiameter = this.largeShellDiameter;
                    this.mandrelTwoDiameter = this.largeMandrelDiameter;
                    this.mandrelThreeDiameter = this.largeMandrelDiameter;

                    this.bundleThreeHeight = this.mediumBundleHeight;
                    this.bundleThreeDiameter = this.mediumBundleDiameter;
                    this.shellThreeDiameter = this.mediumShellDiameter;
                    this.mandrelFourDiameter = this.mediumMandrelDiameter;
                }
            }
            else if (this.Exchanger.NumberOfBundles == 2)
            {
                // Two bundles: the wider gets large and the other medium, and equal diameters both
                // get medium. Level three fields keep whatever they held before.
                if (this.Exchanger.bundleOne.BundleDiameter > this.Exchanger.bundleTwo.BundleDiameter)
                {
                    this.bundleOneHeight = this.largeBundleHeight;
                    this.bundleOneDiameter = this.largeBundleDiameter;
                    this.shellOneDiameter = this.largeShellDiameter;
                    this.mandrelOneDiameter = this.largeMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;
                }
                else if (this.Exchanger.bundleOne.BundleDiameter < this.Exchanger.bundleTwo.BundleDiameter)
                {
                    this.bundleOneHeight = this.mediumBundleHeight;
                    this.bundleOneDiameter = this.mediumBundleDiameter;
                    this.shellOneDiameter = this.mediumShellDiameter;
                    this.mandrelOneDiameter = this.mediumMandrelDiameter;

                    this.bundleTwoHeight = this.largeBundleHeight;
                    this.bundleTwoDiameter = this.largeBundleDiameter;
                    this.shellTwoDiameter = this.largeShellDiameter;
                    this.mandrelTwoDiameter = this.largeMandrelDiameter;
                    this.mandrelThreeDiameter = this.largeMandrelDiameter;
                }
                else
                {
                    this.bundleOneHeight = this.mediumBundleHeight;
                    this.bundleOneDiameter = this.mediumBundleDiameter;
                    this.shellOneDiameter = this.mediumShellDiameter;
                    this.mandrelOneDiameter = this.mediumMandrelDiameter;

                    this.bundleTwoHeight = this.mediumBundleHeight;
                    this.bundleTwoDiameter = this.mediumBundleDiameter;
                    this.shellTwoDiameter = this.mediumShellDiameter;
                    this.mandrelTwoDiameter = this.mediumMandrelDiameter;
                    this.mandrelThreeDiameter = this.mediumMandrelDiameter;
                }
            }
            else if (this.Exchanger.NumberOfBundles == 1)
            {
                // One bundle always takes medium. For other counts every field keeps its old
                // value; the tapers and sizes are still computed from those values while
                // ApplyChanges collapses all levels.
                this.bundleOneHeight = this.mediumBundleHeight;
                this.bundleOneDiameter = this.mediumBundleDiameter;
                this.shellOneDiameter = this.mediumShellDiameter;
                this.mandrelOneDiameter = this.mediumMandrelDiameter;
            }
        }

        /// <summary>
        /// Builds each bundle's stream lists from host arrays. For every stream it reads which
        /// bundles the stream occupies, its flow direction and its side, then adds an In entry to
        /// the bundle where it enters and an Out entry to the bundle where it leaves. Index 0 is
        /// the top level, as in ApplyStreams. BundleList must hold at least as many bundles as the
        /// host count.
        /// </summary>
        private void PlaceStreams()
        {
            // The loops below only ever Add to the bundles' stream lists; they never remove
            // entries.
            Exchanger.ClearBundles();

            int numberOfBundles = System.Convert.ToInt32(app.GetScalar("MCHE_NumShells", 0).szValue);

            // Streams are numbered from 1, and that number serves both as the host array index and
            // as the StreamNumber shown in the labels.
            numStreams = System.Convert.ToInt32(app.GetScalar("Exch_NumStreams", 0).szValue);

            for (int i = 1; i <= numStreams; i++)
            {
                // Always three slots, one per level, so the indexing below is valid with fewer
                // bundles. Slots for missing levels stay 0 and count as unoccupied.
                List<int> occupancy = new List<int>(3);
                occupancy.Add(0);
                occupancy.Add(0);
                occupancy.Add(0);

                if (numberOfBundles >= 1)
                {
                    // A value of 1 marks the stream as passing through that bundle, and any other
                    // number counts as absent. Convert.ToInt32 throws if the host text is not an
                    // integer.
                    occupancy[0] = System.Convert.ToInt32(app.GetArray("OccupancyBundle1").get_szValues(i));
                }

                if (numberOfBundles >= 2)
                {
                    occupancy[1] = System.Convert.ToInt32(app.GetArray("OccupancyBundle2").get_szValues(i));
                }

                if (numberOfBundles >= 3)
                {
                    occupancy[2] = System.Convert.ToInt32(app.GetArray("OccupancyBundle3").get_szValues(i));
                }

                int flow = 0;
                int side = 0;

                // int.TryParse leaves 0 when the text doesn't parse. Flow 0 matches neither branch
                // below, so such a stream gets no entries.
                int.TryParse(app.GetArray("StrSpec_FlowDirection").get_szValues(i), out flow);
                int.TryParse(app.GetArray("StrSpec_Shellside").get_szValues(i), out side);

                // Flow 2 scans from the bottom level upward: the first occupied bundle met is
                // where the stream enters, and the last one met is where it leaves. Example with
                // three bundles and occupancy [0, 1, 1]: j = 2 sets both to 2, then j = 1 moves
                // the out index to 1, so In goes on the bottom bundle and Out on the middle one.
                if (flow == 2)
                {
                    // count up
                    int inFlow = -1;
                    int outFlow = -1;

                    for (int j = numberOfBundles - 1; j >= 0; j--)
                    {
                        if (inFlow == -1 && occupancy[j] == 1)
                        {
                            inFlow = j;
                            outFlow = j;
                        }
                        else if (inFlow != -1 && occupancy[j] == 1)
                        {
                            outFlow = j;
                        }
                    }

                    // Side 1 puts the pair on the shell-side lists and side 2 on the tube-side
                    // lists; any other side adds nothing. inFlow stays -1 when no bundle is
                    // occupied, and then nothing is added. With a single occupied bundle, In and
                    // Out land on the same bundle.
                    if (side == 1 && inFlow != -1)
                    {
                        Stream inStream = new Stream();
                        inStream.StreamNumber = i;
                        inStream.StreamType = StreamType.In;
                        Exchanger.BundleList[inFlow].ShellSideStreams.Add(inStream);

                        Stream outStream = new Stream();
                        outStream.StreamNumber = i;
                        outStream.StreamType = StreamType.Out;
                        Exchanger.BundleList[outFlow].ShellSideStreams.Add(outStream);
                    }
                    else if (side == 2 && inFlow != -1)
                    {
                        Stream inStream = new Stream();
                        inStream.StreamNumber = i;
                        inStream.StreamType = StreamType.In;
                        Exchanger.BundleList[inFlow].TubeSideStreams.Add(inStream);

                        Stream outStream = new Stream();
                        outStream.StreamNumber = i;
                        outStream.StreamType = StreamType.Out;
                        Exchanger.BundleList[outFlow].TubeSideStreams.Add(outStream);
                    }
                }
                else if (flow == 1)
                {
                    // count down
                    int inFlow = -1;
                    int outFlow = -1;

                    // Flow 1 scans the other way, from the top down. With occupancy [0, 1, 1] the
                    // stream enters at index 1 and leaves at index 2, the bottom bundle.
                    for (int j = 0; j < numberOfBundles; j++)
                    {
                        if (inFlow == -1 && occupancy[j] == 1)
                        {
                            inFlow = j;
                            outFlow = j;
                        }
                        else if (inFlow != -1 && occupancy[j] == 1)
                        {
                            outFlow = j;
                        }
                    }

                    if (side == 1 && inFlow != -1)
                    {
                        Stream inStream = new Stream();
                        inStream.StreamNumber = i;
                        inStream.StreamType = StreamType.In;
                        Exchanger.BundleList[inFlow].ShellSideStreams.Add(inStream);

                        Stream outStream = new Stream();
                        outStream.StreamNumber = i;
                        outStream.StreamType = StreamType.Out;
                        Exchanger.BundleList[outFlow].ShellSideStreams.Add(outStream);
                    }
                    else if (side == 2 && inFlow != -1)
                    {
                        Stream inStream = new Stream();
                        inStream.StreamNumber = i;
                        inStream.StreamType = StreamType.In;
                        Exchanger.BundleList[inFlow].TubeSideStreams.Add(inStream);

                        Stream outStream = new Stream();
                        outStream.StreamNumber = i;
                        outStream.StreamType = StreamType.Out;
                        Exchanger.BundleList[outFlow].TubeSideStreams.Add(outStream);
                    }
                }
            }
        }

        /// <summary>
        /// Writes stream numbers onto the twelve labels and sets the twelve arrows: three levels,
        /// each with shell side and tube side, each with In and Out. It reads the lists already on
        /// each bundle and builds none. Levels at or past NumberOfBundles are never reached, so
        /// their texts keep what they held before.
        /// </summary>
        private void ApplyStreams()
        {
            // Every arrow is made visible first because an earlier call may have collapsed it.
            // Below, each arrow is collapsed again only if its list is empty.
            SSTopInArrow.Visibility = Visibility.Visible;
            SSTopOutArrow.Visibility = Visibility.Visible;
            TSTopInArrow.Visibility = Visibility.Visible;
            TSTopOutArrow.Visibility = Visibility.Visible;

            SSMiddleInArrow.Visibility = Visibility.Visible;
            SSMiddleOutArrow.Visibility = Visibility.Visible;
            TSMiddleInArrow.Visibility = Visibility.Visible;
            TSMiddleOutArrow.Visibility = Visibility.Visible;

            SSBottomInArrow.Visibility = Visibility.Visible;
            SSBottomOutArrow.Visibility = Visibility.Visible;
            TSBottomInArrow.Visibility = Visibility.Visible;
            TSBottomOutArrow.Visibility = Visibility.Visible;

            // Level i goes to the Top, Middle and Bottom controls for i = 0, 1 and 2. BundleList
            // must hold at least NumberOfBundles entries.
            for (int i = 0; i < Exchanger.NumberOfBundles; i++)
            {
                string inStreams = "";
                string outStreams = "";

                // In and Out entries are gathered into comma-joined strings of stream numbers, and
                // entries of any other type are left out. Example: shell-side In 1, Out 2 and In 3
                // build "1,3," and "2," before the trailing commas are trimmed.
                for (int j = 0; j < Exchanger.BundleList[i].ShellSideStreams.Count; j++)
                {
                    if (Exchanger.BundleList[i].ShellSideStreams[j].StreamType == StreamType.In)
                    {
                        inStreams = inStreams + Exchanger.BundleList[i].ShellSideStreams[j].StreamNumber.ToString().Trim() + ",";
                    }
                    else if (Exchanger.BundleList[i].ShellSideStreams[j].StreamType == StreamType.Out)
                    {
                        outStreams = outStreams + Exchanger.BundleList[i].ShellSideStreams[j].StreamNumber.ToString().Trim() + ",";
                    }
                }
                // TrimEnd removes only trailing commas, turning "1,3," into "1,3". An empty list
                // stays empty, and the visibility checks below depend on that.
                inStreams = inStreams.TrimEnd(',');
                outStreams = outStreams.TrimEnd(',');
                string tubeInStreams = "";
                string tubeOutStreams = "";

                // The tube side is built the same way into its own pair of strings.
                for (int j = 0; j < Exchanger.BundleList[i].TubeSideStreams.Count; j++)
                {
                    if (Exchanger.BundleList[i].TubeSideStreams[j].StreamType == StreamType.In)
                    {
                        tubeInStreams = tubeInStreams + Exchanger.BundleList[i].TubeSideStreams[j].StreamNumber.ToString().Trim() + ",";
                    }
                    else if (Exchanger.BundleList[i].TubeSideStreams[j].StreamType == StreamType.Out)
                    {
                        tubeOutStreams = tubeOutStreams + Exchanger.BundleList[i].TubeSideStreams[j].StreamNumber.ToString().Trim() + ",";
                    }
                }
                tubeInStreams = tubeInStreams.TrimEnd(',');
                tubeOutStreams = tubeOutStreams.TrimEnd(',');

                if (i == 0)
                {
                    SSTopInText.Text = inStreams;
                    SSTopOutText.Text = outStreams;

                    TSTopInText.Text = tubeInStreams;
                    TSTopOutText.Text = tubeOutStreams;

                    // An empty list means no stream of that kind at this level, so its arrow is
                    // collapsed and only the empty text remains.
                    if (inStreams == "")
                    {
                        this.SSTopInArrow.Visibility = Visibility.Collapsed;
                    }
                    if (outStreams == "")
                    {
                        this.SSTopOutArrow.Visibility = Visibility.Collapsed;
                    }
                    if (tubeInStreams == "")
                    {
                        this.TSTopInArrow.Visibility = Visibility.Collapsed;
                    }
                    if (tubeOutStreams == "")
                    {
                        this.TSTopOutArrow.Visibility = Visibility.Collapsed;
                    }
                }
                else if (i == 1)
                {
                    // Middle level, i = 1: same texts and the same arrow rule as the top level.
                    SSMiddleInText.Text = inStreams;
                    SSMiddleOutText.Text = outStreams;

                    TSMiddleInText.Text = tubeInStreams;
                    TSMiddleOutText.Text = tubeOutStreams;

                    if (inStreams == "")
                    {
                        this.SSMiddleInArrow.Visibility = Visibility.Collapsed;
                    }
                    if (outStreams == "")
                    {
                        this.SSMiddleOutArrow.Visibility = Visibility.Collapsed;
                    }
                    if (tubeInStreams == "")
                    {
                        this.TSMiddleInArrow.Visibility = Visibility.Collapsed;
                    }
                    if (tubeOutStreams == "")
                    {
                        this.TSMiddleOutArrow.Visibility = Visibility.Collapsed;
                    }
                }
                else if (i == 2)
                {
                    // Bottom level, i = 2, reached only when the exchanger reports three or more
                    // bundles.
                    SSBottomInText.Text = inStreams;
                    SSBottomOutText.Text = outStreams;

                    TSBottomInText.Text = tubeInStreams;
                    TSBottomOutText.Text = tubeOutStreams;

                    if (inStreams == "")
                    {
                        this.SSBottomInArrow.Visibility = Visibility.Collapsed;
                    }
                    if (outStreams == "")
                    {
                        this.SSBottomOutArrow.Visibility = Visibility.Collapsed;
                    }
                    if (tubeInStreams == "")
                    {
                        this.TSBottomInArrow.Visibility = Visibility.Collapsed;
                    }
                    if (tubeOutStreams == "")
                    {
                        this.TSBottomOutArrow.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        #endregion How to Update Bundle Visuals
    }
}
