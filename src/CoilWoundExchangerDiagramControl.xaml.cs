/*
 * Draws a proportional side view of a coil-wound exchanger with up to three stacked bundles, each
 * inside a shell, with tapers between shells, mandrels, end caps and dimension labels. A change to
 * the bound MyExchanger value reaches RefreshUserControl. That method scales the exchanger's real
 * diameters and heights into pixel fields through UpdateBundleDimensions, then queues
 * FixTaperCoordinates and ApplyChanges on the dispatcher. ApplyChanges sizes the XAML shapes and
 * grid rows from those fields, hides unused bundles and rebuilds the dimension canvases through
 * the Add helpers. The scaled fields and label strings are shared state that the scaling step must
 * fill before the queued drawing reads them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using ATVInterfacesVB;

namespace CoilWoundDiagrams
{
    /// <summary>
    /// Interaction logic for CoilWoundExchangerDiagramControl.xaml
    /// </summary>
    public partial class CoilWoundExchangerDiagramControl : UserControl
    {
        /// <summary>
        /// Registers MyExchanger with MyExchangerChanged as its change callback. Assigning the
        /// property, directly or through the binding made in SetApp, is what copies a new exchanger
        /// into the Exchanger field and starts a redraw.
        /// </summary>
        public static DependencyProperty MyExchangerProperty =
             DependencyProperty.Register("MyExchanger", typeof(Exchanger), typeof(CoilWoundExchangerDiagramControl), new FrameworkPropertyMetadata(new Exchanger(), new PropertyChangedCallback(MyExchangerChanged)));
        /// <summary>
        /// Scaled pixel sizes read by ApplyChanges and the taper methods. SetDefaultDimensions
        /// fills them from the preset fields below; UpdateBundleDimensions and GetBundleDimensions
        /// overwrite them with values scaled so the widest shell becomes bundMaxHeight pixels.
        /// </summary>
        private double bundleOneHeight;
        private double bundleTwoHeight;
        private double bundleThreeHeight;
        private double bundleOneDiameter;
        private double bundleTwoDiameter;
        private double bundleThreeDiameter;
        private double shellOneDiameter;
        private double shellTwoDiameter;
        private double shellThreeDiameter;
        /// <summary>
        /// There are four mandrel widths for three bundles. In ApplyChanges the first mandrel takes
        /// bundle one's height gap, the second and third take bundle two's, and the fourth takes
        /// bundle three's; both scaling methods fill the third from bundle two's mandrel diameter.
        /// </summary>
        private double mandrelOneDiameter;
        private double mandrelTwoDiameter;
        private double mandrelThreeDiameter;
        private double mandrelFourDiameter;
        /// <summary>
        /// Fixed pixel presets read only by SetDefaultDimensions. Each group grows from small to
        /// large, so the default picture widens from top to bottom.
        /// </summary>
        private double smallBundleHeight = 60;
        private double mediumBundleHeight = 80;
        private double largeBundleHeight =120;
        private double smallBundleDiameter = 36;
        private double mediumBundleDiameter = 52;
        private double largeBundleDiameter = 68;
        private double smallMandrelDiameter = 20;
        private double mediumMandrelDiameter = 30;
        private double largeMandrelDiameter = 40;
        private double smallShellDiameter = 72;
        private double mediumShellDiameter = 86;
        private double largeShellDiameter = 100;
        /// <summary>
        /// Stroke thickness in pixels. Taper ends are inset by the whole value, or by half of it
        /// when the bundle diameters are equal, and Iterate folds it into the taper angle.
        /// </summary>
        private double thickness = 2.0;
        /// <summary>
        /// Height of each taper row between two shells; every taper line runs from y 0 to this
        /// value.
        /// </summary>
        private double taperCanvasHeight = 20.0;
        /// <summary>
        /// The control is canvasWidth plus two side columns wide (200 + 2·100 = 400) and
        /// canvasIntervals·4 + taperCanvasHeight·2 + bundMaxHeight·3 tall (400 + 40 + 360 = 800).
        /// Every shape and dimension is centred on canvasWidth / 2 = 100.
        /// </summary>
        private double sidecanvasWidth = 100.0;
        private double canvasWidth = 200.0;
        private double canvasIntervals = 100.0;
        /// <summary>
        /// Height of every shell row and the pixel width of the widest shell after scaling; scaled
        /// bundle heights are clamped to this value so a bundle never exceeds its shell row.
        /// </summary>
        private double bundMaxHeight = 120.0;
        /// <summary>
        /// Label texts placed next to the dimension lines. UpdateBundleDimensions copies them from
        /// the exchanger, and GetBundleDimensions builds them from app values; a label left empty
        /// draws a TextBlock with no text.
        /// </summary>
        private string shellonediamstring = "";
        private string shelltwodiamstring = "";
        private string shellthreediamstring = "";
        private string bundleonediamstring = "";
        private string bundletwodiamstring = "";
        private string bundlethreediamstring = "";
        private string bundleoneheightstring = "";
        private string bundletwoheightstring = "";
        private string bundlethreeheightstring = "";
        /// <summary>
        /// Source whose DataChecked handler CleanUp detaches; CleanUp does nothing while this is
        /// null.
        /// </summary>
        private IATVApp app = null;
        /// <summary>
        /// Exchanger currently drawn. MyExchangerChanged replaces it on each property change.
        /// RefreshUserControl swaps in a zero-bundle exchanger when no shell diameter can serve as
        /// scale; only this field changes then, and MyExchanger keeps its value.
        /// </summary>
        public Exchanger Exchanger = new Exchanger();

        public CoilWoundExchangerDiagramControl()
        {
            // Builds the XAML tree only; nothing is sized or drawn until MyExchanger changes or
            // RefreshUserControl is called.
            InitializeComponent();
        }

        /// <summary>
        /// Resets all pixel sizes to presets: bundle heights 60, 80 and 120, bundle diameters 36,
        /// 52 and 68, shells 72, 86 and 100. The third mandrel takes the medium preset like the
        /// second, matching the pairing of mandrels around bundle two.
        /// </summary>
        void SetDefaultDimensions()
        {
            //Default
            bundleOneHeight = smallBundleHeight;
            bundleTwoHeight= mediumBundleHeight;
            bundleThreeHeight = largeBundleHeight;

            bundleOneDiameter = smallBundleDiameter;
            bundleTwoDiameter = mediumBundleDiameter;
            bundleThreeDiameter = largeBundleDiameter;

            mandrelOneDiameter = smallMandrelDiameter;
            mandrelTwoDiameter = mediumMandrelDiameter;
            mandrelThreeDiameter = mediumMandrelDiameter;
            mandrelFourDiameter = largeMandrelDiameter;

            shellOneDiameter = smallShellDiameter;
            shellTwoDiameter = mediumShellDiameter;
            shellThreeDiameter = largeShellDiameter;
        }

        /// <summary>
        /// Recomputes both pairs of taper lines from the current scaled diameters, so it has to run
        /// after the scaling step; RefreshUserControl queues it just before ApplyChanges.
        /// </summary>
        void FixTaperCoordinates()
        {
            FixTopBundleTaper(bundleOneDiameter, bundleTwoDiameter);
            FixBottomBundleTaper(bundleTwoDiameter, bundleThreeDiameter);
        }

        /// <summary>
        /// Positions TopLeftLine and TopRightLine between the first and second shell. The branch is
        /// chosen by comparing bundle diameters, while the end points lie at shell diameters: each
        /// line runs from the first shell's side at y 0 to the second shell's side at y
        /// taperCanvasHeight. When either diameter is NaN, none of the three comparisons holds and
        /// the lines keep their previous coordinates.
        /// </summary>
        void FixTopBundleTaper(double bundleonediameter, double bundletwodiameter)
        {
            // Bundle one is wider than bundle two. The lower end of each line moves inward by one
            // thickness, and the angle helpers then shift both ends by half a thickness split into
            // cosine and sine parts.
            if (bundleonediameter > bundletwodiameter)
            {
                double x1 = 0;
                double y1 = 0;
                double x2 = 0;
                double y2 = 0;
                 //adding left side Line in TopBundleTaperCanvas
                 x1 = canvasWidth / 2 - shellOneDiameter / 2;
                 y1 = 0;
                 x2 = canvasWidth / 2 - shellTwoDiameter / 2 + thickness;
                 y2 = taperCanvasHeight;
                // The left line here pairs with RightTaper and the mirrored right line with
                // LeftTaper; the widening branch below swaps this pairing.
                RightTaper(ref x1, ref x2, ref y1, ref y2);

                TopLeftLine.X1 = x1;
                TopLeftLine.X2 = x2;
                TopLeftLine.Y1 = y1;
                TopLeftLine.Y2 = y2;

                //adding right side Line in TopBundleTaperCanvas
                 x1 = canvasWidth / 2 + shellOneDiameter / 2;
                 y1 = 0;
                 x2 = canvasWidth / 2 + shellTwoDiameter / 2 - thickness;
                 y2 = taperCanvasHeight;
                LeftTaper(ref x1, ref x2, ref y1, ref y2);
                TopRightLine.X1 = x1;
                TopRightLine.X2 = x2;
                TopRightLine.Y1 = y1;
                TopRightLine.Y2 = y2;
            }
            else if (bundleonediameter < bundletwodiameter)
            {
                 //adding left side Line in TopBundleTaperCanvas
                 double x1 = 0;
                 double y1 = 0;
                 double x2 = 0;
                 double y2 = 0;


                 x1 = canvasWidth / 2 - shellOneDiameter / 2+ thickness;
                 y1 = 0;
                 x2 = canvasWidth / 2 - shellTwoDiameter / 2;
                 y2 = taperCanvasHeight;
                // LeftTaper sees this line with h = 20 and w = |66 − 57 − 2| = 7, giving an angle
                // near 0.33 rad, so the ends move about 0.95 px in x and 0.32 px in y.
                LeftTaper(ref x1, ref x2, ref y1, ref y2);
                TopLeftLine.X1 = x1;
                TopLeftLine.X2 = x2;
                TopLeftLine.Y1 = y1;
                TopLeftLine.Y2 = y2;

                //adding right side Line in TopBundleTaperCanvas
                 x1 = canvasWidth / 2 + shellOneDiameter / 2 - thickness;
                 y1 = 0;
                 x2 = canvasWidth / 2 + shellTwoDiameter / 2;
                 y2 = taperCanvasHeight;
                RightTaper(ref x1, ref x2, ref y1, ref y2);
                TopRightLine.X1 = x1;
                TopRightLine.X2 = x2;
                TopRightLine.Y1 = y1;
                TopRightLine.Y2 = y2;
            }
            else if (bundleonediameter == bundletwodiameter)
            {
                 //adding left side Line in TopBundleTaperCanvas
                 double x1 = 0;
                 double y1 = 0;
                 double x2 = 0;
                 double y2 = 0;

                 x1 = canvasWidth / 2 - shellOneDiameter / 2 + thickness / 2;
                 y1 = 0;
                 x2 = canvasWidth / 2 - shellTwoDiameter / 2 + thickness / 2;
                 y2 = taperCanvasHeight;
                TopLeftLine.X1 = x1;
                TopLeftLine.X2 = x2;
                TopLeftLine.Y1 = y1;
                TopLeftLine.Y2 = y2;

                //adding right side Line in TopBundleTaperCanvas
                 x1 = canvasWidth / 2 + shellOneDiameter / 2 - thickness / 2;
                 y1 = 0;
                 x2 = canvasWidth / 2 + shellTwoDiameter / 2 - thickness / 2;
                 y2 = taperCanvasHeight;
                TopRightLine.X1 = x1;
                TopRightLine.X2 = x2;
                TopRightLine.Y1 = y1;
                TopRightLine.Y2 = y2;
            }
        }

        /// <summary>
        /// Same rules as FixTopBundleTaper, applied to BottomLeftLine and BottomRightLine between
        /// the second and third shells. The branch depends on bundle two against bundle three.
        /// </summary>
        void FixBottomBundleTaper(double bundletwodiameter, double bundlethreediameter)
        {
            if (bundletwodiameter > bundlethreediameter)
            {
                //adding left side Line in BottomBundleTaperCanvas
                double x1 = 0;
                double y1 = 0;
                double x2 = 0;
                double y2 = 0;

                // Narrowing case: for example, shells 100 above 86 put the left line from x 50 at
                // y 0 to x 100 − 43 + 2 = 59 at y 20.
                x1 = canvasWidth / 2 - shellTwoDiameter / 2;
                y1 = 0;
                x2 = canvasWidth / 2 - shellThreeDiameter / 2 + thickness;
                y2 = taperCanvasHeight;
                RightTaper(ref x1, ref x2, ref y1, ref y2);
                BottomLeftLine.X1 = x1;
                BottomLeftLine.X2 = x2;
                BottomLeftLine.Y1 = y1;
                BottomLeftLine.Y2 = y2;

                //adding right side Line in BottomBundleTaperCanvas
                x1 = canvasWidth / 2 + shellTwoDiameter / 2;
                y1 = 0;
                x2 = canvasWidth / 2 + shellThreeDiameter / 2 - thickness;
                y2 = taperCanvasHeight;
                LeftTaper(ref x1, ref x2, ref y1, ref y2);
                BottomRightLine.X1 = x1;
                BottomRightLine.X2 = x2;
                BottomRightLine.Y1 = y1;
                BottomRightLine.Y2 = y2;
            }
            else if (bundletwodiameter < bundlethreediameter)
            {
                //adding left side Line in BottomBundleTaperCanvas
                double x1 = 0;
                double y1 = 0;
                double x2 = 0;
                double y2 = 0;

                // Widening case: with the presets (shells 86 and 100) the left line runs from x 59
                // at y 0 to x 50 at y 20.
                x1 = canvasWidth / 2 - shellTwoDiameter / 2 + thickness;
                y1 = 0;
                x2 = canvasWidth / 2 - shellThreeDiameter / 2;
                y2 = taperCanvasHeight;
                LeftTaper(ref x1, ref x2, ref y1, ref y2);
                BottomLeftLine.X1 = x1;
                BottomLeftLine.X2 = x2;
                BottomLeftLine.Y1 = y1;
                BottomLeftLine.Y2 = y2;

                //adding right side Line in BottomBundleTaperCanvas
                x1 = canvasWidth / 2 + shellTwoDiameter / 2 - thickness;
                y1 = 0;
                x2 = canvasWidth / 2 + shellThreeDiameter / 2;
                y2 = taperCanvasHeight;
                RightTaper(ref x1, ref x2, ref y1, ref y2);
                BottomRightLine.X1 = x1;
                BottomRightLine.X2 = x2;
                BottomRightLine.Y1 = y1;
                BottomRightLine.Y2 = y2;
            }
            else if (bundletwodiameter == bundlethreediameter)
            {
                //adding left side Line in BottomBundleTaperCanvas
                double x1 = 0;
                double y1 = 0;
                double x2 = 0;
                double y2 = 0;

                // Equal bundle diameters: half-thickness insets at both ends and no angle
                // correction, as in the top taper.
                x1 = canvasWidth / 2 - shellTwoDiameter / 2 + thickness / 2;
                y1 = 0;
                x2 = canvasWidth / 2 - shellThreeDiameter / 2 + thickness / 2;
                y2 = taperCanvasHeight;
                BottomLeftLine.X1 = x1;
                BottomLeftLine.X2 = x2;
                BottomLeftLine.Y1 = y1;
                BottomLeftLine.Y2 = y2;


                //adding right side Line in BottomBundleTaperCanvas
                x1 = canvasWidth / 2 + shellTwoDiameter / 2 - thickness / 2;
                y1 = 0;
                x2 = canvasWidth / 2 + shellThreeDiameter / 2 - thickness / 2;
                y2 = taperCanvasHeight;
                BottomRightLine.X1 = x1;
                BottomRightLine.X2 = x2;
                BottomRightLine.Y1 = y1;
                BottomRightLine.Y2 = y2;
            }
        }

        /// <summary>
        /// Solves the angle on the line as given, then moves the start left and up and the end
        /// right and down by w1 = t/2·cos(angle) and h1 = t/2·sin(angle), where t is the thickness.
        /// For angle 0.33 and t 2, w1 ≈ 0.95 and h1 ≈ 0.32.
        /// </summary>
        private void LeftTaper(ref double x1,ref double x2,ref double y1,ref double y2)
        {
            double angle =Iterate(x1,y1,x2,y2);
            double h1 = thickness / 2 * Math.Sin(angle);
            double w1 = thickness / 2 * Math.Cos(angle);
            x1 = x1 - w1;
            y1 = y1 - h1;
            x2 = x2 + w1;
            y2 = y2 + h1;
        }

        /// <summary>
        /// Mirror of LeftTaper. Iterate receives the end points swapped, so its width becomes |x2 −
        /// x1 − thickness|, and the start moves right and up while the end moves left and down by
        /// the same cosine and sine parts.
        /// </summary>
        private void RightTaper(ref double x1, ref double x2, ref double y1, ref double y2)
        {
            double angle = Iterate(x2, y2, x1, y1);
            double h1 = thickness / 2 * Math.Sin(angle);
            double w1 = thickness / 2 * Math.Cos(angle);
            x1 = x1 + w1;
            y1 = y1 - h1;
            x2 = x2 - w1;
            y2 = y2 + h1;
        }

        /// <summary>
        /// Newton's method on f(angle) = 0, using a forward-difference slope with step 0.001 and
        /// starting at π/4. The height is the absolute vertical span, and the width is the absolute
        /// horizontal span after one thickness is subtracted. The loop stops when a step changes
        /// the angle by less than 0.001, or after 100 steps, and returns the last estimate either
        /// way.
        /// </summary>
        private double Iterate(double x1, double y1, double x2, double y2)
        {
            double angle = Math.PI / 4;
            double deriv = 0.001;
            for(int a=0; a<100; a++)
            {
                double temp = angle;
                double h = Math.Abs(y2 - y1);
                double w = Math.Abs(x1 - x2 - thickness);
                double t = Math.Abs(thickness);
                // Newton update: angle − f(angle) / ((f(angle + 0.001) − f(angle)) / 0.001).
                angle = angle - (f(angle, h, w, t)) / ((f(angle + deriv, h, w, t) - f(angle, h, w, t)) / deriv);
                if (Math.Abs(temp -angle)<0.001)
                {
                    // Setting the counter to 100 ends the loop after this pass, acting as a break.
                    a = 100;
                }
            }
            return angle;
        }

        /// <summary>
        /// Zero where angle + atan((height + thick·sin angle) / width) = π/2. With height 20, width
        /// 7 and thick 2, the root is near 0.33 rad. When width is 0 and height is positive, the
        /// ratio is infinite, Atan gives π/2, f equals the angle, and Newton lands on 0 after one
        /// step.
        /// </summary>
        private double f(double a, double height, double width, double thick)
        {
            return Math.Atan((height+ thick*Math.Sin(a)) / width) - Math.PI / 2 + a;
        }

        /// <summary>
        /// Fixes the outer layout from the size fields. mainGrid has columns 100, 200 and 100 and
        /// rows 100, 100, Auto, 100, 100; every bundle canvas is 200 × 120. ElementAt throws when
        /// mainGrid has fewer than five rows or three columns.
        /// </summary>
        void SetCanvasSize()
        {
            // 100·4 + 20·2 + 120·3 = 800 pixels tall and 200 + 2·100 = 400 wide with the current
            // fields.
            this.Height = canvasIntervals * 4 + taperCanvasHeight * 2 + bundMaxHeight * 3;
            this.Width = canvasWidth + sidecanvasWidth * 2;
            mainGrid.RowDefinitions.ElementAt<RowDefinition>(0).Height = new System.Windows.GridLength(canvasIntervals);
            mainGrid.RowDefinitions.ElementAt<RowDefinition>(1).Height = new System.Windows.GridLength(canvasIntervals);
            // The middle row is Auto, so it sizes to its content rather than to a fixed interval.
            mainGrid.RowDefinitions.ElementAt<RowDefinition>(2).Height = new System.Windows.GridLength(1, GridUnitType.Auto);
            mainGrid.RowDefinitions.ElementAt<RowDefinition>(3).Height = new System.Windows.GridLength(canvasIntervals);
            mainGrid.RowDefinitions.ElementAt<RowDefinition>(4).Height = new System.Windows.GridLength(canvasIntervals);

            mainGrid.ColumnDefinitions.ElementAt<ColumnDefinition>(0).Width = new System.Windows.GridLength(sidecanvasWidth);
            mainGrid.ColumnDefinitions.ElementAt<ColumnDefinition>(1).Width = new System.Windows.GridLength(canvasWidth);
            mainGrid.ColumnDefinitions.ElementAt<ColumnDefinition>(2).Width = new System.Windows.GridLength(sidecanvasWidth);
            // rightSideCanvasGrid's first column is twice canvasWidth, 400 pixels.
            rightSideCanvasGrid.ColumnDefinitions.ElementAt<ColumnDefinition>(0).Width = new System.Windows.GridLength(canvasWidth*2);

            BundleOneCanvas.Height = bundMaxHeight;
            BundleOneCanvas.Width = canvasWidth;
            BundleTwoCanvas.Height = bundMaxHeight;
            BundleTwoCanvas.Width = canvasWidth;
            BundleThreeCanvas.Height = bundMaxHeight;
            BundleThreeCanvas.Width = canvasWidth;
            TopDimen.Width = canvasWidth;
            // TopDimen is two intervals tall (200 px); ApplyChanges draws the top diameter line at
            // y 90 and its break mark at y 230 in this canvas.
            TopDimen.Height = canvasIntervals*2;
            MiddleDimen.Width = canvasWidth;
            MiddleDimen.Height = bundMaxHeight;
            BottomDimen.Width = canvasWidth;
            // NaN is WPF's automatic size, so BottomDimen takes no fixed height.
            BottomDimen.Height = double.NaN;
        }

        /// <summary>
        /// Redraws the whole diagram from the scaled fields. It sizes the bundle rectangles and
        /// shells, clears and rebuilds every dimension canvas, then hides the bundles beyond
        /// NumberOfBundles. Because the canvases are cleared first, running it twice gives the same
        /// picture. It reads the scaled fields, so it has to follow UpdateBundleDimensions.
        /// </summary>
        void ApplyChanges()
        {
            //Externally SIMPLE bundle dimesions
            topRectangle.Width = bundleOneDiameter;
            middleRectangle.Width = bundleTwoDiameter;
            bottomRectangle.Width = bundleThreeDiameter;
            //shell
            topBundle.Width =  shellOneDiameter;
            middleBundle.Width =  shellTwoDiameter;
            bottomBundle.Width =  shellThreeDiameter;
            //bundles
            topRectangle.Height =  bundleOneHeight;
            middleRectangle.Height =  bundleTwoHeight;
            bottomRectangle.Height =  bundleThreeHeight;
            //shell
            topBundle.Height =  bundMaxHeight;
            middleBundle.Height =  bundMaxHeight;
            bottomBundle.Height =  bundMaxHeight;

            double topshelllength = 0;
            double middleshelllength = 0;
            double bottomshelllength = 0;
            double mandrelLength = 0;
            double lastMandrelLength = 0;

            // Clearing first stops repeated redraws from stacking duplicate labels, lines and
            // break marks on the canvases.
            TopDimen.Children.Clear();
            MiddleDimen.Children.Clear();
            BottomDimen.Children.Clear();
            leftSideCanvas.Children.Clear();
            BundleOneCanvas.Children.Clear();
            BundleTwoCanvas.Children.Clear();
            BundleThreeCanvas.Children.Clear();

            //set dimensions of exchanger canvas
            SetCanvasSize();
            ShowAllBundles();
            // Chooses end-cap widths and end-mandrel widths. The top cap follows shell one, the
            // bottom cap follows the last shell in use, and the last mandrel takes the mandrel
            // width next to the last bundle (the third mandrel for two bundles).
            if (this.Exchanger.NumberOfBundles == (int)CWBundleType.Three)
            {
                topshelllength = shellOneDiameter;
                bottomshelllength = shellThreeDiameter;
                mandrelLength = mandrelOneDiameter;
                lastMandrelLength = mandrelFourDiameter;
            }
            else if (this.Exchanger.NumberOfBundles == (int)CWBundleType.Two)
            {
                topshelllength = shellOneDiameter;
                bottomshelllength = shellTwoDiameter;
                mandrelLength = mandrelOneDiameter;
                lastMandrelLength = mandrelThreeDiameter;
                // Only the bottom bundle is hidden; ExchangerHeightDimen ends at 2·120 + 20 = 260.
                CollapseBottomBundle();
            }
            else if (this.Exchanger.NumberOfBundles == (int)CWBundleType.One)
            {
                topshelllength = shellOneDiameter;
                bottomshelllength = shellOneDiameter;
                mandrelLength = mandrelOneDiameter;
                lastMandrelLength = mandrelOneDiameter;
                // Order matters: each collapse sets ExchangerHeightDimen and the last call wins,
                // so collapsing bottom (260) then middle leaves 120, one shell row.
                CollapseBottomBundle();
                CollapseMiddleBundle();
            }
            else
            {
                // Any count other than the three enum values hides everything; the cap widths stay
                // 0, so both end-cap borders become 0 × 0.
                mandrelLength = 0;
                lastMandrelLength = 0;
                CollapseBottomBundle();
                CollapseMiddleBundle();
                CollapseTopBundle();
            }
            //shell carrier attributes
            topBorder.Height = topshelllength / 2;
            topBorder.Width = topshelllength;
            topEllipse.Margin = new Thickness(0, 0, 0, -1 * topBorder.Height);
            bottomBorder.Height = bottomshelllength / 2;
            bottomBorder.Width = bottomshelllength;
            // The bottom cap mirrors the top one, with a negative top margin instead of a bottom
            // margin.
            bottomEllipse.Margin = new Thickness(0, -1 * bottomBorder.Height, 0, 0);
            //Externally Heavy mandrel
            //mandrels overall dimension and delta_height from the top
            zeroMandrel.Width = mandrelLength ;
            zeroMandrelDelH.Width = mandrelLength ;
            firstMandrel.Width = mandrelOneDiameter;
            firstMandrelDelH.Width = mandrelOneDiameter;
            secondMandrel.Width = mandrelTwoDiameter;
            secondMandrelDelH.Width = mandrelTwoDiameter;
            thirdMandrel.Width = mandrelThreeDiameter;
            thirdMandrelDelH.Width = mandrelThreeDiameter;
            fourthMandrel.Width = mandrelFourDiameter;
            fourthMandrelDelH.Width = mandrelFourDiameter;
            lastMandrel.Width = lastMandrelLength;
            lastMandrelDelH.Width = lastMandrelLength;

            // Each DelH height is the gap between the shell row's top and a vertically centred
            // bundle: (120 − bundle height) / 2. A bundle 80 tall leaves a gap of 20. Zero and
            // first use bundle one, second and third use bundle two, fourth and last use bundle
            // three.
            zeroMandrelDelH.Height = bundMaxHeight / 2 - bundleOneHeight / 2;
            firstMandrelDelH.Height = bundMaxHeight / 2 - bundleOneHeight / 2;
            secondMandrelDelH.Height = bundMaxHeight / 2 - bundleTwoHeight / 2;
            thirdMandrelDelH.Height = bundMaxHeight / 2 - bundleTwoHeight / 2;
            fourthMandrelDelH.Height = bundMaxHeight / 2 - bundleThreeHeight / 2;
            lastMandrelDelH.Height = bundMaxHeight / 2 - bundleThreeHeight / 2;

            //diameter dimensions
            double canvasheight = 0;
            if (this.Exchanger.NumberOfBundles > 0)
            { 
                canvasheight = bundMaxHeight;
                double X1 = (canvasWidth - topshelllength) / 2;
                double X2 = topshelllength + (canvasWidth - topshelllength) / 2;
                double Y1 = canvasIntervals+ canvasIntervals ;
                double Y2 = canvasIntervals - 10;
                // Break mark across the top shell's width at y 200 + 30 = 230, a quarter of a
                // shell row past two intervals.
                AddHorizontalBreakLine(TopDimen, X1, canvasIntervals + canvasIntervals + bundMaxHeight / 4, (X2 - X1));
                X1 = (canvasWidth - bundleOneDiameter) / 2;
                X2 = bundleOneDiameter + (canvasWidth - bundleOneDiameter) / 2;
                Y1 = canvasIntervals + canvasIntervals + zeroMandrelDelH.Height;
                Y2 = canvasIntervals - 10;
                // Bundle one's diameter label and arrowed line sit at y 90. The dotted extension
                // lines drop from there to y 200 plus bundle one's top gap, at both ends of the
                // bundle width.
                AddBoldText(TopDimen, bundleonediamstring, (X2 + X1) / 2, Y2 , DiagramTextRotate.Zero, 12);
                AddHorizontalDimensionLine(TopDimen, X1, Y2, (X2 - X1));
                AddDimensionExtensionLines(TopDimen, new System.Windows.Point(X1, Y2), new System.Windows.Point(X1, Y1), new System.Windows.Point(X2, Y2), new System.Windows.Point(X2, Y1));
            }
            // The diameter of the last bundle goes in BottomDimen. canvasheight is the stacked
            // height of the bundles in use: 2·120 + 20 = 260 for two bundles, or 3·120 + 2·20 =
            // 400 for three.
            if (this.Exchanger.NumberOfBundles > 1)
            {
                double tempBundlediameter=0;
                double tempShellDiameter=0;
                double tempMandrelHeight=0;
                string tempBundleDiamStr;
                // Two bundles take bundle two's values and gap; any larger count takes bundle
                // three's values and the fourth mandrel gap.
                if (this.Exchanger.NumberOfBundles == 2)
                {
                    canvasheight = bundMaxHeight * 2 + taperCanvasHeight;
                    tempBundlediameter = bundleTwoDiameter ;
                    tempShellDiameter = shellTwoDiameter ;   
                    tempMandrelHeight = secondMandrelDelH.Height ;
                    tempBundleDiamStr = bundletwodiamstring;
                }
                else
                {
                    canvasheight = bundMaxHeight * 3 + taperCanvasHeight*2;
                    tempBundlediameter = bundleThreeDiameter ;
                    tempShellDiameter = shellThreeDiameter ;    
                    tempMandrelHeight =  fourthMandrelDelH.Height ;
                     tempBundleDiamStr = bundlethreediamstring;
                }

                double X1 = (canvasWidth - tempShellDiameter) / 2;
                double X2 = tempShellDiameter + (canvasWidth - tempShellDiameter) / 2;
                double Y1 = canvasheight;
                double Y2 = canvasheight + canvasIntervals +canvasIntervals - 10;
                // Break mark across the last shell's width, 3·120/4 = 90 px above canvasheight.
                AddHorizontalBreakLine(BottomDimen, X1, canvasheight - 3 * bundMaxHeight / 4, (X2 - X1));

                X1 = (canvasWidth - tempBundlediameter) / 2;
                X2 = tempBundlediameter + (canvasWidth - tempBundlediameter) / 2;
                Y1 = canvasheight - tempMandrelHeight;
                // Label and arrowed line at canvasheight + 100 + 20 (380 for two bundles).
                // Extension lines rise to canvasheight minus the last bundle's gap.
                Y2 = canvasheight + canvasIntervals + 20;
                AddBoldText(BottomDimen, tempBundleDiamStr, (X2 + X1) / 2, Y2 , DiagramTextRotate.Zero, 12);
                AddHorizontalDimensionLine(BottomDimen, X1, Y2, (X2 - X1));
                AddDimensionExtensionLines(BottomDimen, new System.Windows.Point(X1, Y2), new System.Windows.Point(X1, Y1), new System.Windows.Point(X2, Y2), new System.Windows.Point(X2, Y1));
            }
            // Bundle two's diameter goes in the 120-pixel MiddleDimen, with a break mark at y 30.
            // The label and arrowed line sit at 60 + 25 − bundle two's gap; this dimension has no
            // extension lines. A bundle 80 tall puts them at y 65.
            if (this.Exchanger.NumberOfBundles > 2)
            {
                canvasheight = bundMaxHeight * 3 + taperCanvasHeight * 2;

                double X1 = (canvasWidth - shellTwoDiameter) / 2;
                double X2 = shellTwoDiameter + (canvasWidth - shellTwoDiameter) / 2;
                double Y1 = (bundMaxHeight) / 2 + 25 - secondMandrelDelH.Height;
                AddHorizontalBreakLine(MiddleDimen, X1, bundMaxHeight / 4, (X2 - X1));
                X1 = (canvasWidth - bundleTwoDiameter) / 2;
                X2 = bundleTwoDiameter + (canvasWidth - bundleTwoDiameter) / 2;
                Y1 = bundMaxHeight / 2 + 25 - thirdMandrelDelH.Height;
                AddBoldText(MiddleDimen, bundletwodiamstring, (X2 + X1) / 2, Y1 , DiagramTextRotate.Zero, 12);
                AddHorizontalDimensionLine(MiddleDimen, X1, Y1, (X2 - X1));

            }

            //bundle height dimensions
            if (this.Exchanger.NumberOfBundles > 0)
            {
                // Bundle heights are drawn in each bundle's own canvas as a vertical arrowed line
                // at x 100 + 15 = 115. The line runs from the top gap to 120 minus the bottom gap,
                // so its length equals the scaled bundle height. The label sits at mid-height,
                // rotated 90°, and dotted extension lines run back to x = half the shell width.
                double X1 = shellOneDiameter / 2;
                double X2 = canvasWidth / 2 + 15;
                double Y1 = zeroMandrelDelH.Height;
                double Y2 = bundMaxHeight - firstMandrelDelH.Height;
                canvasheight = bundMaxHeight;
                AddBoldText(BundleOneCanvas, bundleoneheightstring, X2, (Y1+ Y2)/2, DiagramTextRotate.Ninety, 12);
                AddVerticalDimensionLine(BundleOneCanvas, X2, Y1, (Y2 - Y1));
                AddDimensionExtensionLines(BundleOneCanvas, new System.Windows.Point(X2, Y1), new System.Windows.Point(X1, Y1), new System.Windows.Point(X2, Y2), new System.Windows.Point(X1, Y2));
            }
            if (this.Exchanger.NumberOfBundles > 1)
            {
                // Same construction for bundle two, using the gaps of the second and third
                // mandrels.
                canvasheight = bundMaxHeight * 2 + taperCanvasHeight;
                double tempShellDiameter = shellTwoDiameter;

                double X1 = tempShellDiameter/2;
                double X2 = canvasWidth / 2 + 15;
                double Y1 = secondMandrelDelH.Height;
                double Y2 = bundMaxHeight - thirdMandrelDelH.Height ;
                AddBoldText(BundleTwoCanvas, bundletwoheightstring, X2, (Y1 + Y2) / 2, DiagramTextRotate.Ninety, 12);
                AddVerticalDimensionLine(BundleTwoCanvas, X2, Y1, (Y2 - Y1));
                AddDimensionExtensionLines(BundleTwoCanvas, new System.Windows.Point(X2, Y1), new System.Windows.Point(X1, Y1), new System.Windows.Point(X2, Y2), new System.Windows.Point(X1, Y2));
            }
            if (this.Exchanger.NumberOfBundles > 2)
            {
                // Same construction for bundle three, using the gaps of the fourth and last
                // mandrels.
                canvasheight = bundMaxHeight * 3 + taperCanvasHeight * 2;
                double tempShellDiameter = shellThreeDiameter ;

                double X1 = tempShellDiameter / 2;
                double X2 = canvasWidth / 2 + 15;
                double Y1 = fourthMandrelDelH.Height;
                double Y2 = bundMaxHeight - lastMandrelDelH.Height ;
                AddBoldText(BundleThreeCanvas, bundlethreeheightstring, X2, (Y1 + Y2) / 2, DiagramTextRotate.Ninety, 12);
                AddVerticalDimensionLine(BundleThreeCanvas, X2, Y1, (Y2 - Y1));
                AddDimensionExtensionLines(BundleThreeCanvas, new System.Windows.Point(X2, Y1), new System.Windows.Point(X1, Y1), new System.Windows.Point(X2, Y2), new System.Windows.Point(X1, Y2));
            }
        }

        /// <summary>
        /// Hides bundle one's shell and both end mandrels, and zeroes Row0 and the related
        /// dimension rows. ExchangerHeightDimen becomes 0, which is only correct as the last of the
        /// three collapse calls, for zero bundles.
        /// </summary>
        void CollapseTopBundle()
        {
            topBundle.Visibility = Visibility.Collapsed;
            zeroMandrel.Visibility = Visibility.Collapsed;
            lastMandrel.Visibility =  Visibility.Collapsed;
            Row0.Height = new GridLength(0);
            ExchangerHeightDimen.Height = new GridLength(0);
            BundleOneDimen.Height = new GridLength(0);
        }

        /// <summary>
        /// Hides bundle two, the upper taper and the first and second mandrels, and sets
        /// ExchangerHeightDimen to one shell row (120).
        /// </summary>
        void CollapseMiddleBundle()
        {
            middleBundle.Visibility = Visibility.Collapsed;
            TopBundleTaperCanvas.Visibility =Visibility.Collapsed;
            firstMandrel.Visibility = Visibility.Collapsed;
            secondMandrel.Visibility =  Visibility.Collapsed;
            Row1.Height = new GridLength(0);
            Row2.Height = new GridLength(0);
            ExchangerHeightDimen.Height = new GridLength(bundMaxHeight);
            TaperOneDimen.Height = new GridLength(0);
            BundleTwoDimen.Height = new GridLength(0);
        }

        /// <summary>
        /// Hides bundle three, the lower taper and the third and fourth mandrels;
        /// ExchangerHeightDimen becomes 2·120 + 20 = 260.
        /// </summary>
        void CollapseBottomBundle()
        {
            bottomBundle.Visibility =  Visibility.Collapsed;
            BottomBundleTaperCanvas.Visibility =  Visibility.Collapsed;
            thirdMandrel.Visibility = Visibility.Collapsed ;
            fourthMandrel.Visibility =  Visibility.Collapsed;
            Row3.Height = new GridLength(0);
            Row4.Height = new GridLength(0);
            ExchangerHeightDimen.Height = new GridLength(bundMaxHeight*2 + taperCanvasHeight);
            TaperTwoDimen.Height = new GridLength(0);
            BundleThreeDimen.Height = new GridLength(0);
        }

        /// <summary>
        /// Reverses every collapse. All shells, tapers and mandrels become visible, and the
        /// bundleCanvas rows are set by index to shell, taper, shell, taper, shell (120, 20, 120,
        /// 20, 120). The total of 400 is written to ExchangerHeightDimen.
        /// </summary>
        void ShowAllBundles()
        {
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
            bundleCanvas.RowDefinitions.ElementAt<RowDefinition>(0).Height = new GridLength(bundMaxHeight);
            bundleCanvas.RowDefinitions.ElementAt<RowDefinition>(1).Height = new GridLength(taperCanvasHeight);
            bundleCanvas.RowDefinitions.ElementAt<RowDefinition>(2).Height = new GridLength(bundMaxHeight);
            bundleCanvas.RowDefinitions.ElementAt<RowDefinition>(3).Height = new GridLength(taperCanvasHeight);
            bundleCanvas.RowDefinitions.ElementAt<RowDefinition>(4).Height = new GridLength(bundMaxHeight);
            bundleCanvas.ColumnDefinitions.ElementAt<ColumnDefinition>(0).Width = new GridLength(canvasWidth);
            ExchangerHeightDimen.Height = new GridLength(bundMaxHeight * 3 + taperCanvasHeight * 2);
            BundleOneDimen.Height = new GridLength(bundMaxHeight);
            TaperOneDimen.Height = new GridLength(taperCanvasHeight);
            BundleTwoDimen.Height = new GridLength(bundMaxHeight);
            TaperTwoDimen.Height = new GridLength(taperCanvasHeight);
            BundleThreeDimen.Height = new GridLength(bundMaxHeight);
        }

        /// <summary>
        /// Entry point for a redraw. Zero bundles collapse every row at once; otherwise the scaling
        /// runs synchronously here. The drawing itself is queued with BeginInvoke at normal
        /// priority, so FixTaperCoordinates and ApplyChanges run later on the control's dispatcher
        /// and read whatever the fields hold at that time.
        /// </summary>
        public void RefreshUserControl()
        {
            if(this.Exchanger.NumberOfBundles == 0)
            {
                CollapseTopBundle() ;
                CollapseMiddleBundle();
                CollapseBottomBundle();
            }
            // A false result means no shell diameter is usable as a scale, so nothing can be drawn
            // in proportion: the queued drawing then draws an empty exchanger, as for zero bundles.
            if (!UpdateBundleDimensions())
            {
                this.Exchanger = new Exchanger { NumberOfBundles = 0 };
                CollapseTopBundle();
                CollapseMiddleBundle();
                CollapseBottomBundle();
            }
            // Tapers are fixed before ApplyChanges, and both rely on the scaled fields set above.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                FixTaperCoordinates();
                ApplyChanges();
            }));
        }

        /// <summary>
        /// Builds a view model on the given app, makes it the DataContext, and binds MyExchanger to
        /// that view model's MyExchanger property. Value changes arriving through the binding then
        /// redraw via MyExchangerChanged.
        /// </summary>
        public void SetApp(IATVApp Iapp)
        {
            DataContext = new CoilWoundDiagramViewModel(Iapp);
            SetBinding(MyExchangerProperty, "MyExchanger");
        }

        /// <summary>
        /// Handler for the app's DataChecked event; it triggers a full redraw.
        /// </summary>
        private void app_DataChecked()
        {
            RefreshUserControl();
        }

        /// <summary>
        /// Detaches app_DataChecked and drops the app reference. A second call returns at once,
        /// because app is then null.
        /// </summary>
        public void CleanUp()
        {
            if (app == null)
                return;
            app.DataChecked -= new IATVApp.DataCheckedEventHandler(app_DataChecked);
            app = null;
        }

        /// <summary>
        /// Converts the exchanger's real dimensions to pixels by dividing by the largest shell
        /// diameter among the bundles in use and multiplying by 120. Shells 2000, 2500 and 3000
        /// become 80, 100 and 120 pixels wide. Returns false when that largest diameter is 0;
        /// the label strings are copied before that check, the scaled sizes stay as they were.
        /// </summary>
        bool UpdateBundleDimensions()
        {
             shellonediamstring =  this.Exchanger.bundleOne.shellDiameterStr;
             shelltwodiamstring = this.Exchanger.bundleTwo.shellDiameterStr;
             shellthreediamstring = this.Exchanger.bundleThree.shellDiameterStr;
             bundleonediamstring = this.Exchanger.bundleOne.bundleDiameterStr;
             bundletwodiamstring = this.Exchanger.bundleTwo.bundleDiameterStr;
             bundlethreediamstring =this.Exchanger.bundleThree.bundleDiameterStr;
             bundleoneheightstring =this.Exchanger.bundleOne.bundleHeightStr;
             bundletwoheightstring = this.Exchanger.bundleTwo.bundleHeightStr;
             bundlethreeheightstring = this.Exchanger.bundleThree.bundleHeightStr;
            // For counts outside the three cases, largest stays 0 but true is returned, and the
            // pixel sizes keep their previous values.
            double largest = 0;
            if (this.Exchanger.NumberOfBundles == (int)CWBundleType.Three)
            {
                double temponeshelldiam, temptwoshelldiam, tempthreeshelldiam;
                double temponebundlediam, temptwobundlediam, tempthreebundlediam;
                double tempbundleoneheight, tempbundletwoheight, tempbundlethreeheight;
                double tempmandrelonediam, tempmandreltwodiam, tempmandrelthreediam;
                temponeshelldiam = this.Exchanger.bundleOne.ShellDiameter;
                temptwoshelldiam = this.Exchanger.bundleTwo.ShellDiameter;
                tempthreeshelldiam = this.Exchanger.bundleThree.ShellDiameter;
                temponebundlediam = this.Exchanger.bundleOne.BundleDiameter;
                temptwobundlediam = this.Exchanger.bundleTwo.BundleDiameter;
                tempthreebundlediam = this.Exchanger.bundleThree.BundleDiameter;
                tempbundleoneheight = this.Exchanger.bundleOne.BundleHeight;
                tempbundletwoheight = this.Exchanger.bundleTwo.BundleHeight;
                tempbundlethreeheight = this.Exchanger.bundleThree.BundleHeight;
                tempmandrelonediam = this.Exchanger.bundleOne.MandrelDiameter;
                tempmandreltwodiam = this.Exchanger.bundleTwo.MandrelDiameter;
                tempmandrelthreediam = this.Exchanger.bundleThree.MandrelDiameter;
                //finding the largest among the three shells, because the largest shell height in constant
                largest = temponeshelldiam > temptwoshelldiam ? temponeshelldiam : temptwoshelldiam;
                if (tempthreeshelldiam > largest)
                    largest = tempthreeshelldiam;
                if (largest == 0)
                    return false;
                shellOneDiameter = temponeshelldiam / largest * bundMaxHeight;
                shellTwoDiameter = temptwoshelldiam / largest * bundMaxHeight;
                shellThreeDiameter = tempthreeshelldiam / largest * bundMaxHeight;
                //repeating the above for bundles
                bundleOneDiameter = temponebundlediam / largest * bundMaxHeight;
                bundleTwoDiameter = temptwobundlediam / largest * bundMaxHeight;
                bundleThreeDiameter = tempthreebundlediam / largest * bundMaxHeight;
                //repeating the above for mandrel
                mandrelOneDiameter = tempmandrelonediam / largest * bundMaxHeight;
                mandrelTwoDiameter = tempmandreltwodiam / largest * bundMaxHeight;
                // The third mandrel reuses bundle two's mandrel diameter, so the two mandrels
                // drawn around bundle two have equal widths.
                mandrelThreeDiameter = tempmandreltwodiam / largest * bundMaxHeight;
                mandrelFourDiameter = tempmandrelthreediam / largest * bundMaxHeight;
                //repeating above for bundles heights
                bundleOneHeight = tempbundleoneheight / largest * bundMaxHeight;
                bundleTwoHeight = tempbundletwoheight / largest * bundMaxHeight;
                bundleThreeHeight = tempbundlethreeheight / largest * bundMaxHeight;
                // Clamp: a bundle 4000 tall against a widest shell of 3000 scales to 160 and is
                // cut to 120, so it fits its shell row.
                if (bundleOneHeight > bundMaxHeight)
                    bundleOneHeight = bundMaxHeight;
                if (bundleTwoHeight > bundMaxHeight)
                    bundleTwoHeight = bundMaxHeight;
                if (bundleThreeHeight > bundMaxHeight)
                    bundleThreeHeight = bundMaxHeight;
            }
            else if (this.Exchanger.NumberOfBundles == (int)CWBundleType.Two)
            {
                double temponeshelldiam, temptwoshelldiam;
                double temponebundlediam, temptwobundlediam;
                double tempbundleoneheight, tempbundletwoheight;
                double tempmandrelonediam, tempmandreltwodiam;
                temponeshelldiam = this.Exchanger.bundleOne.ShellDiameter;
                temptwoshelldiam = this.Exchanger.bundleTwo.ShellDiameter;
                temponebundlediam = this.Exchanger.bundleOne.BundleDiameter;
                temptwobundlediam = this.Exchanger.bundleTwo.BundleDiameter;
                tempbundleoneheight = this.Exchanger.bundleOne.BundleHeight;
                tempbundletwoheight = this.Exchanger.bundleTwo.BundleHeight;
                tempmandrelonediam = this.Exchanger.bundleOne.MandrelDiameter;
                tempmandreltwodiam = this.Exchanger.bundleTwo.MandrelDiameter;

                //finding the largest among the two shells, because the largest shell height in constant
                largest = temponeshelldiam > temptwoshelldiam ? temponeshelldiam : temptwoshelldiam;
                if (largest == 0)
                    return false;
                //dividing each of the components with the largest and multiplying with the bundMaxHeight to obtain proportional output scale
                shellOneDiameter = temponeshelldiam / largest * bundMaxHeight;
                shellTwoDiameter = temptwoshelldiam / largest * bundMaxHeight;
                //repeating the above for bundles
                bundleOneDiameter = temponebundlediam / largest * bundMaxHeight;
                bundleTwoDiameter = temptwobundlediam / largest * bundMaxHeight;
                //repeating the above for mandrel
                mandrelOneDiameter = tempmandrelonediam / largest * bundMaxHeight;
                mandrelTwoDiameter = tempmandreltwodiam / largest * bundMaxHeight;
                mandrelThreeDiameter = tempmandreltwodiam / largest * bundMaxHeight;
                //repeating above for bundles heights
                bundleOneHeight = tempbundleoneheight / largest * bundMaxHeight;
                bundleTwoHeight = tempbundletwoheight / largest * bundMaxHeight;
                if (bundleOneHeight > bundMaxHeight)
                    bundleOneHeight = bundMaxHeight;
                if (bundleTwoHeight > bundMaxHeight)
                    bundleTwoHeight = bundMaxHeight;
            }
            else if (this.Exchanger.NumberOfBundles == (int)CWBundleType.One)
            {
                double temponeshelldiam;
                double temponebundlediam;
                double tempbundleoneheight;
                double tempmandrelonediam;

                temponeshelldiam = this.Exchanger.bundleOne.ShellDiameter;
                temponebundlediam = this.Exchanger.bundleOne.BundleDiameter;
                tempbundleoneheight = this.Exchanger.bundleOne.BundleHeight;
                tempmandrelonediam = this.Exchanger.bundleOne.MandrelDiameter;

                // With a single shell, that shell always scales to exactly 120, and everything
                // else is measured against it.
                largest = temponeshelldiam;
                if (largest == 0)
                    return false;
                shellOneDiameter = temponeshelldiam / largest * bundMaxHeight;
                bundleOneDiameter = temponebundlediam / largest * bundMaxHeight;
                mandrelOneDiameter = tempmandrelonediam / largest * bundMaxHeight;
                bundleOneHeight = tempbundleoneheight / largest * bundMaxHeight;
                if (bundleOneHeight > bundMaxHeight)
                    bundleOneHeight = bundMaxHeight;
            }
           
            return true;
        }

        /// <summary>
        /// Reads the dimensions by name from the app instead of from Exchanger. The shell count
        /// comes from the "MCHE_NumShells" scalar, and per-bundle values come from the
        /// "ShellDiameterInt", "BundleOD", "BundleHeightEst" and "MandrelOD" arrays at indices 1 to
        /// the count. Every label is cleared first, then rebuilt only for values above 0. Scaling
        /// follows the same rules as UpdateBundleDimensions.
        /// </summary>
        void GetBundleDimensions()
        {
            shellonediamstring = "";
            shelltwodiamstring = "";
            shellthreediamstring = "";
            bundleonediamstring = "";
            bundletwodiamstring = "";
            bundlethreediamstring = "";
            bundleoneheightstring = "";
            bundletwoheightstring = "";
            bundlethreeheightstring = "";

            // A count other than 1, 2 or 3 leaves every label empty and the pixel sizes unchanged.
            int numshell = Convert.ToInt32(app.GetScalar("MCHE_NumShells").szValue);

            double largest = 0;
            if (numshell == 3)
            {
                // Each value starts at 0 before its parse call, and a label is built only when the
                // value ends above 0.
                double temponeshelldiam = 0, temptwoshelldiam = 0, tempthreeshelldiam = 0;
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("ShellDiameterInt").get_szValues(1), ref temponeshelldiam);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("ShellDiameterInt").get_szValues(2), ref temptwoshelldiam);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("ShellDiameterInt").get_szValues(3), ref tempthreeshelldiam);
                // "{0:0.##} " keeps at most two decimals and adds a space before the array's unit:
                // 2500.456 gives "2500.46 " and 2500 gives "2500 ", each followed by Uom.
                if ( temponeshelldiam > 0)
                    shellonediamstring= String.Format("{0:0.##} ", temponeshelldiam) + app.GetArray("ShellDiameterInt").Uom;
                if ( temptwoshelldiam > 0)
                    shelltwodiamstring= String.Format("{0:0.##} ", temptwoshelldiam) + app.GetArray("ShellDiameterInt").Uom;
                if ( tempthreeshelldiam > 0)
                    shellthreediamstring= String.Format("{0:0.##} ", tempthreeshelldiam) + app.GetArray("ShellDiameterInt").Uom;

                double temponebundlediam = 0, temptwobundlediam = 0, tempthreebundlediam = 0; 
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("BundleOD").get_szValues(1), ref temponebundlediam);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("BundleOD").get_szValues(2), ref temptwobundlediam);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("BundleOD").get_szValues(3), ref tempthreebundlediam);
                if ( temponebundlediam > 0)
                    bundleonediamstring= String.Format("{0:0.##} ", temponebundlediam)  + app.GetArray("BundleOD").Uom;
                if ( temptwobundlediam > 0)
                    bundletwodiamstring= String.Format("{0:0.##} ", temptwobundlediam) + app.GetArray("BundleOD").Uom;
                if ( tempthreebundlediam > 0)
                    bundlethreediamstring= String.Format("{0:0.##} ", tempthreebundlediam) + app.GetArray("BundleOD").Uom;

                double tempbundleoneheight = 0, tempbundletwoheight = 0, tempbundlethreeheight = 0; 
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("BundleHeightEst").get_szValues(1), ref tempbundleoneheight);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("BundleHeightEst").get_szValues(2), ref tempbundletwoheight);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("BundleHeightEst").get_szValues(3), ref tempbundlethreeheight);
                if ( tempbundleoneheight > 0)
                    bundleoneheightstring= String.Format("{0:0.##} ", tempbundleoneheight) + app.GetArray("BundleHeightEst").Uom;
                if ( tempbundletwoheight > 0)
                    bundletwoheightstring= String.Format("{0:0.##} ", tempbundletwoheight) + app.GetArray("BundleHeightEst").Uom;
                if ( tempbundlethreeheight > 0)
                    bundlethreeheightstring = String.Format("{0:0.##} ", tempbundlethreeheight) + app.GetArray("BundleHeightEst").Uom;

                // Mandrel diameters set widths only; no label is built for them.
                double tempmandrelonediam = 0, tempmandreltwodiam = 0, tempmandrelthreediam = 0; 
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("MandrelOD").get_szValues(1), ref tempmandrelonediam);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("MandrelOD").get_szValues(2), ref tempmandreltwodiam);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("MandrelOD").get_szValues(3), ref tempmandrelthreediam);
                //finding the largest among the three shells, because the largest shell height in constant
                largest = temponeshelldiam > temptwoshelldiam ? temponeshelldiam : temptwoshelldiam;
                if (tempthreeshelldiam > largest)
                    largest = tempthreeshelldiam;
                shellOneDiameter = temponeshelldiam / largest * bundMaxHeight;
                shellTwoDiameter = temptwoshelldiam / largest * bundMaxHeight;
                shellThreeDiameter = tempthreeshelldiam / largest * bundMaxHeight;
                //repeating the above for bundles
                bundleOneDiameter = temponebundlediam / largest * bundMaxHeight;
                bundleTwoDiameter = temptwobundlediam / largest * bundMaxHeight;
                bundleThreeDiameter = tempthreebundlediam / largest * bundMaxHeight;
                //repeating the above for mandrel
                mandrelOneDiameter = tempmandrelonediam / largest * bundMaxHeight;
                mandrelTwoDiameter = tempmandreltwodiam / largest * bundMaxHeight;
                mandrelThreeDiameter = tempmandreltwodiam / largest * bundMaxHeight;
                mandrelFourDiameter = tempmandrelthreediam / largest * bundMaxHeight;
                //repeating above for bundles heights
                bundleOneHeight = tempbundleoneheight / largest * bundMaxHeight;
                bundleTwoHeight = tempbundletwoheight / largest * bundMaxHeight;
                bundleThreeHeight = tempbundlethreeheight / largest * bundMaxHeight;
                if (bundleOneHeight > bundMaxHeight)
                    bundleOneHeight = bundMaxHeight;
                if (bundleTwoHeight > bundMaxHeight)
                    bundleTwoHeight = bundMaxHeight;
                if (bundleThreeHeight > bundMaxHeight)
                    bundleThreeHeight = bundMaxHeight;
              
            }
            else if (numshell == 2)
            {
                // Two-shell case: the same label rules and scaling as above for the first two
                // indices only; bundle three's fields are left as they were.
                double temponeshelldiam = 0, temptwoshelldiam = 0;
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("ShellDiameterInt").get_szValues(1), ref temponeshelldiam);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("ShellDiameterInt").get_szValues(2), ref temptwoshelldiam);
                if (temponeshelldiam > 0)
                    shellonediamstring = String.Format("{0:0.##} ", temponeshelldiam) + app.GetArray("ShellDiameterInt").Uom;
                if (temptwoshelldiam > 0)
                    shelltwodiamstring = String.Format("{0:0.##} ", temptwoshelldiam) + app.GetArray("ShellDiameterInt").Uom;

                double temponebundlediam = 0, temptwobundlediam = 0; 
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("BundleOD").get_szValues(1), ref temponebundlediam);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("BundleOD").get_szValues(2), ref temptwobundlediam);
                if (temponebundlediam > 0)
                    bundleonediamstring = String.Format("{0:0.##} ", temponebundlediam) + app.GetArray("BundleOD").Uom;
                if (temptwobundlediam > 0)
                    bundletwodiamstring = String.Format("{0:0.##} ", temptwobundlediam) + app.GetArray("BundleOD").Uom;

                double tempbundleoneheight = 0, tempbundletwoheight = 0;
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("BundleHeightEst").get_szValues(1), ref tempbundleoneheight);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("BundleHeightEst").get_szValues(2), ref tempbundletwoheight);
                if (tempbundleoneheight > 0)
                    bundleoneheightstring = String.Format("{0:0.##} ", tempbundleoneheight) + app.GetArray("BundleHeightEst").Uom;
                if (tempbundletwoheight > 0)
                    bundletwoheightstring = String.Format("{0:0.##} ", tempbundletwoheight) + app.GetArray("BundleHeightEst").Uom;

                double tempmandrelonediam = 0, tempmandreltwodiam = 0;
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("MandrelOD").get_szValues(1), ref tempmandrelonediam);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("MandrelOD").get_szValues(2), ref tempmandreltwodiam);
                largest = temponeshelldiam > temptwoshelldiam ? temponeshelldiam : temptwoshelldiam;
                shellOneDiameter = temponeshelldiam / largest * bundMaxHeight;
                shellTwoDiameter = temptwoshelldiam / largest * bundMaxHeight;
                //repeating the above for bundles
                bundleOneDiameter = temponebundlediam / largest * bundMaxHeight;
                bundleTwoDiameter = temptwobundlediam / largest * bundMaxHeight;
                //repeating the above for mandrel
                mandrelOneDiameter = tempmandrelonediam / largest * bundMaxHeight;
                mandrelTwoDiameter = tempmandreltwodiam / largest * bundMaxHeight;
                mandrelThreeDiameter = tempmandreltwodiam / largest * bundMaxHeight;
                //repeating above for bundles heights
                bundleOneHeight = tempbundleoneheight / largest * bundMaxHeight;
                bundleTwoHeight = tempbundletwoheight / largest * bundMaxHeight;
                if (bundleOneHeight > bundMaxHeight)
                    bundleOneHeight = bundMaxHeight;
                if (bundleTwoHeight > bundMaxHeight)
                    bundleTwoHeight = bundMaxHeight;
            }
            else if (numshell == 1)
            {
                // One-shell case: each array is read at index 1 only, and the shell scales to
                // exactly 120.
                double temponeshelldiam = 0, temponebundlediam = 0, tempbundleoneheight = 0, tempmandrelonediam = 0;
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("ShellDiameterInt").get_szValues(1), ref temponeshelldiam);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("BundleOD").get_szValues(1), ref temponebundlediam);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("BundleHeightEst").get_szValues(1), ref tempbundleoneheight);
                CIntlSafeConversion.TryParseIntSafeDouble(app.GetArray("MandrelOD").get_szValues(1), ref tempmandrelonediam);
                if (temponeshelldiam > 0)
                    shellonediamstring = String.Format("{0:0.##} ", temponeshelldiam) + app.GetArray("ShellDiameterInt").Uom;
                if (temponebundlediam > 0)
                    bundleonediamstring = String.Format("{0:0.##} ", temponebundlediam) + app.GetArray("BundleOD").Uom;
                if (tempbundleoneheight > 0)
                    bundleoneheightstring = String.Format("{0:0.##} ", tempbundleoneheight) + app.GetArray("BundleHeightEst").Uom;

                //percentage scaling of Exchanger Bundles
                largest = temponeshelldiam;
                shellOneDiameter = temponeshelldiam / largest * bundMaxHeight;
                bundleOneDiameter = temponebundlediam / largest * bundMaxHeight;
                mandrelOneDiameter = tempmandrelonediam / largest * bundMaxHeight;
                bundleOneHeight = tempbundleoneheight / largest * bundMaxHeight;
                if (bundleOneHeight > bundMaxHeight)
                    bundleOneHeight = bundMaxHeight;
                
            }
           
        }
        /// <summary>
        /// Creates a bold TextBlock at the given size (12 unless stated) and hands it to
        /// AddTextBlock for placement.
        /// </summary>
        void AddBoldText(Canvas c,string s, double x, double y, DiagramTextRotate d, double Fontsize = 12)
        {
            TextBlock tb = new TextBlock();
            tb.Text = s;
            tb.FontSize = Fontsize;
            tb.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            AddTextBlock(c,s, tb,x, y, d);
        }
        /// <summary>
        /// Measures the text with FormattedText in the block's font and offsets the anchor by
        /// rotation. At 0°, the text is centred horizontally with its bottom edge on y. At 90°, the
        /// text turns clockwise about its top-left corner, so x moves right by the text height and
        /// y up by half its width, placing the text right of x and centred on y. At 180°, no offset
        /// is applied.
        /// </summary>
        void AddTextBlock(Canvas c,string s, TextBlock tb, double x, double y, DiagramTextRotate d)
        {
            FormattedText text2 = new FormattedText(tb.Text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, 
                        new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch), tb.FontSize, Brushes.Black);
            if (d == DiagramTextRotate.Zero)
            {
                tb.RenderTransform = new RotateTransform(angle: 0.0);
                x -= text2.Width / 2;
                y -= text2.Height;
            }
            else if (d == DiagramTextRotate.Ninety)
            {
                tb.RenderTransform = new RotateTransform(angle: 90.0);
                x += text2.Height;
                y -= text2.Width / 2;
            }
            else if (d == DiagramTextRotate.OneHundredEighty)
            {
                tb.RenderTransform = new RotateTransform(angle: 180.0);
            }
            else if (d == DiagramTextRotate.TwoHundredSeventy)
            {
                tb.RenderTransform = new RotateTransform(angle: 270.0);
                x -= text2.Height;
                y -= text2.Width / 2;
            }
            // Canvas position plus Add: later children paint over earlier ones, so labels cover
            // break marks drawn before them.
            Canvas.SetLeft(tb, x);
            Canvas.SetTop(tb, y);
            c.Children.Add(tb);
        }

        /// <summary>
        /// Draws a horizontal line from x to x + linewidth at y, with filled arrowheads 5 px long
        /// and 6 px tall pointing outward at both ends. Aliased edges keep the one-pixel line from
        /// blurring across two pixels.
        /// </summary>
        void AddHorizontalDimensionLine(Canvas c,double x, double y, double linewidth)
        {
            double x1 = x;
            double x2 = x + linewidth;
            double y1 = y;
            Line L = new Line();
            RenderOptions.SetEdgeMode(L, EdgeMode.Aliased);
            L.Stroke = new SolidColorBrush(Colors.Black);
            L.X1 = x1;
            L.Y1 = y1;
            L.X2 = x2;
            L.Y2 = y1;
            c.Children.Add(L);

            //left arrow
            Path p = new Path();
            p.Stroke = new SolidColorBrush(Colors.Black);
            p.Fill = new SolidColorBrush(Colors.Black);
            // Left arrowhead: a closed, filled triangle with its tip at (x1, y1) and its base 5 px
            // to the right, spanning y1 ± 3.
            p.Data = new PathGeometry(new PathFigure[]{ new PathFigure(new System.Windows.Point(x1 + 5, y1),
                new PathSegment[] {
                    new LineSegment(new System.Windows.Point(x1 + 5, y1 - 3), true),
                    new LineSegment(new System.Windows.Point(x1, y1), true),
                    new LineSegment(new System.Windows.Point(x1 + 5, y1 + 3), true),
                    new LineSegment(new System.Windows.Point(x1 + 5, y1), true)
                }, true) });
            c.Children.Add(p);
            //right arrow
            p = new Path();
            p.Stroke = new SolidColorBrush(Colors.Black);
            p.Fill = new SolidColorBrush(Colors.Black);
            // Right arrowhead mirrors the left one, with its tip at x2.
            p.Data = new PathGeometry(new PathFigure[]{ new PathFigure(new System.Windows.Point(x2 - 5, y1),
                new PathSegment[] {
                    new LineSegment(new System.Windows.Point(x2 - 5, y1 ), true),
                    new LineSegment(new System.Windows.Point(x2 - 5, y1 - 3), true),
                    new LineSegment(new System.Windows.Point(x2, y1), true),
                    new LineSegment(new System.Windows.Point(x2 - 5, y1 + 3), true),
                    new LineSegment(new System.Windows.Point(x2 - 5, y1), true)
                }, true) });
            c.Children.Add(p);
        }

        /// <summary>
        /// Vertical counterpart of AddHorizontalDimensionLine: a one-pixel line from y to y +
        /// linewidth at x, with filled triangles 6 px wide and 5 px deep. The triangles point up at
        /// the start and down at the end.
        /// </summary>
        void AddVerticalDimensionLine(Canvas c, double x, double y, double linewidth)
        {
            double x1 = x;
            double y1 = y;
            double y2 = y + linewidth;
            Line L = new Line();
            RenderOptions.SetEdgeMode(L, EdgeMode.Aliased);
            L.Stroke = new SolidColorBrush(Colors.Black);
            L.StrokeThickness = 1;
            L.X1 = x1;
            L.Y1 = y1;
            L.X2 = x1;
            L.Y2 = y2;
            c.Children.Add(L);

            //top arrow
            Path p = new Path();
            p.Stroke = new SolidColorBrush(Colors.Black);
            p.StrokeThickness = 1;
            p.Fill = new SolidColorBrush(Colors.Black);
            p.Data = new PathGeometry(new PathFigure[]{ new PathFigure(new System.Windows.Point(x1, y1),
                new PathSegment[] {
                    new LineSegment(new System.Windows.Point(x1 + 3, y1 + 5), true),
                    new LineSegment(new System.Windows.Point(x1 - 3, y1 + 5), true),
                    new LineSegment(new System.Windows.Point(x1, y1), true)
                }, true) });
            c.Children.Add(p);
            //bottom arrow
            p = new Path();
            p.Stroke = new SolidColorBrush(Colors.Black);
            p.StrokeThickness = 1;
            p.Fill = new SolidColorBrush(Colors.Black);
            p.Data = new PathGeometry(new PathFigure[]{ new PathFigure(new System.Windows.Point(x1, y2),
                new PathSegment[] {
                    new LineSegment(new System.Windows.Point(x1 + 3, y2 - 5), true),
                    new LineSegment(new System.Windows.Point(x1 - 3, y2 - 5), true),
                    new LineSegment(new System.Windows.Point(x1, y2), true)
                }, true) });
            c.Children.Add(p);
        }

        /// <summary>
        /// Draws a break mark. A white filled band 10 px tall extends 3 px past each end and has a
        /// zigzag near the midpoint x3, running from x3 − 6 to x3 + 12; it covers whatever lies
        /// beneath. Dotted black lines then trace the band's top and bottom edges. The band is
        /// added first, so the dotted edges paint over it.
        /// </summary>
        void AddHorizontalBreakLine(Canvas c, double x, double y, double linewidth)
        {
            double x1 = x - 3;
            double y1 = y ;
            double x2 = x + linewidth + 3;
            double x3 = (x1 + x2) / 2;
            Path p = new Path();
            p.Stroke = new SolidColorBrush(Colors.White);
            p.StrokeThickness = 1;
            p.Fill = new SolidColorBrush(Colors.White);
            p.Data = new PathGeometry(new PathFigure[]{ new PathFigure(new System.Windows.Point(x1, y1),
                new PathSegment[] {
                    new LineSegment(new System.Windows.Point(x3 - 6, y1), true),
                    new LineSegment(new System.Windows.Point(x3, y1 + 5), true),
                    new LineSegment(new System.Windows.Point(x3 + 6, y1 - 3), true),
                    new LineSegment(new System.Windows.Point(x3 + 12, y1), true),

                    new LineSegment(new System.Windows.Point(x2, y1), true),
                    new LineSegment(new System.Windows.Point(x2, y1 + 10), true),
                    new LineSegment(new System.Windows.Point(x3 + 12, y1 + 10), true),
                    new LineSegment(new System.Windows.Point(x3 + 6, y1 + 7), true),
                    new LineSegment(new System.Windows.Point(x3, y1 + 15), true),
                    new LineSegment(new System.Windows.Point(x3 - 6, y1 + 10), true),

                    new LineSegment(new System.Windows.Point(x1, y1 + 10), true),
                    new LineSegment(new System.Windows.Point(x1, y1), true)
                }, true) });
            c.Children.Add(p);
            p = new Path();//bottom line
            p.Stroke = new SolidColorBrush(Colors.Black);
            p.StrokeThickness = 1;
            // Dash array {1, 1} gives dashes and gaps one stroke width long, which makes a dotted
            // one-pixel line.
            p.StrokeDashArray = new DoubleCollection { 1, 1 };
            p.Data = new PathGeometry(new PathFigure[]{ new PathFigure(new System.Windows.Point(x1, y1 + 10),
                new PathSegment[] {
                    new LineSegment(new System.Windows.Point(x3 - 6, y1 + 10), true),
                    new LineSegment(new System.Windows.Point(x3, y1 + 15), true),
                    new LineSegment(new System.Windows.Point(x3 + 6, y1 + 7), true),
                    new LineSegment(new System.Windows.Point(x3 + 12, y1 + 10), true),
                    new LineSegment(new System.Windows.Point(x2, y1 + 10), true)
                }, false) });
            c.Children.Add(p);
            p = new Path();//top line
            p.Stroke = new SolidColorBrush(Colors.Black);
            p.StrokeThickness = 1;
            p.StrokeDashArray = new DoubleCollection { 1, 1 };
            p.Data = new PathGeometry(new PathFigure[]{ new PathFigure(new System.Windows.Point(x1, y1),
                new PathSegment[] {
                    new LineSegment(new System.Windows.Point(x3 - 6, y1), true),
                    new LineSegment(new System.Windows.Point(x3,y1 + 5), true),
                    new LineSegment(new System.Windows.Point(x3 + 6, y1 - 3), true),
                    new LineSegment(new System.Windows.Point(x3 + 12, y1), true),
                    new LineSegment(new System.Windows.Point(x2, y1), true)
                }, false) });
            c.Children.Add(p);
        }

        /// <summary>
        /// Draws two dotted one-pixel lines, each from its first point to its second. ApplyChanges
        /// passes a dimension line's end as the first point and the measured edge level as the
        /// second.
        /// </summary>
        void AddDimensionExtensionLines(Canvas c, System.Windows.Point lineOneP1, System.Windows.Point lineOneP2, System.Windows.Point lineTwoP1, System.Windows.Point lineTwoP2)
        {
            Line L = new Line();
            L.Stroke = new SolidColorBrush(Colors.Black);
            L.StrokeThickness = 1;
            L.StrokeDashArray = new DoubleCollection { 1, 1 };
            L.X1 = lineOneP1.X;
            L.Y1 = lineOneP1.Y;
            L.X2 = lineOneP2.X;
            L.Y2 = lineOneP2.Y;
            c.Children.Add(L);

            L = new Line();
            L.Stroke = new SolidColorBrush(Colors.Black);
            L.StrokeThickness = 1;
            L.StrokeDashArray = new DoubleCollection { 1, 1 };
            L.X1 = lineTwoP1.X;
            L.Y1 = lineTwoP1.Y;
            L.X2 = lineTwoP2.X;
            L.Y2 = lineTwoP2.Y;
            c.Children.Add(L);
        }

        /// <summary>
        /// CLR wrapper over MyExchangerProperty; assigning through it takes the same path as the
        /// binding and reaches MyExchangerChanged.
        /// </summary>
        public Exchanger MyExchanger
        {
            get
            {
                return this.GetValue(MyExchangerProperty) as Exchanger;
            }
            set
            {
                SetValue(MyExchangerProperty, value);
            }

        }

        /// <summary>
        /// Static change callback. It copies the new value into the control's Exchanger field and
        /// calls RefreshUserControl, which scales at once and queues the drawing.
        /// </summary>
        private static void MyExchangerChanged(
         DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CoilWoundExchangerDiagramControl MyUserControl = (CoilWoundExchangerDiagramControl)d;
            MyUserControl.Exchanger = (Exchanger)e.NewValue;
            MyUserControl.RefreshUserControl();
        }
    }
}
