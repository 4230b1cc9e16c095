using System;
using System.Collections;
using System.Windows.Forms;

namespace H {
    public struct LinearRegressionParameters {
        public double da, db, dAve, dStdev;
        public int iN;
        public LinearRegressionParameters(double da, double db, double dAve, double dStdev, int iN) {
            this.da = da;
            this.db = db;
            this.dAve = dAve;
            this.dStdev = dStdev;
            this.iN = iN;
        }
    }
    public class HMath {
        public HMath() {
        }
        /// <summary>
        /// Takes y first, then x, and fits over the whole list. Empty lists give iN = 0 and a zero
        /// denominator, so the result is false.
        /// </summary>
        public static bool LinearRegression(ArrayList aly, ArrayList alx,
        out double da, out double db, out double dr, out int iN,
        out double dyAve, out double dxAve, out double dystdev, out double dxstdev) {
            bool bResult = false;
            if (alx.Count == aly.Count) {
                double[] dax = new double[alx.Count];
                double[] day = new double[alx.Count];
                for (int i = 0; i < alx.Count; i++) {
                    dax[i] = Convert.ToDouble(alx[i]);
                    day[i] = Convert.ToDouble(aly[i]);
                }
                bResult = HMath.LinearRegression(day, dax, 0, alx.Count - 1, out da, out db, out dr, out iN, out dyAve, out dxAve, out dystdev, out dxstdev);
            }
            else {
                // Out parameters must be assigned before returning, so each one gets a sentinel.
                da = double.NegativeInfinity;
                db = double.NegativeInfinity;
                dr = double.NegativeInfinity;
                iN = int.MinValue;
                dyAve = double.NegativeInfinity;
                dxAve = double.NegativeInfinity;
                dystdev = double.NegativeInfinity;
                dxstdev = double.NegativeInfinity;
                MessageBox.Show("unequal array dimensions in LinearRegression()");
                bResult = false;
            }
            return bResult;
        }
        /// <summary>
        /// Fits y = da + db·x over the inclusive range iStart..iEnd, and also gives the Pearson
        /// correlation dr, the means and the population standard deviations (divided by iN).
        /// Example x = 1,2,3 and y = 2,4,6: d = 3·14 − 6² = 6, da = (14·12 − 6·28)/6 = 0, db =
        /// (3·28 − 6·12)/6 = 2, dr = 4/√(2·8) = 1.
        /// </summary>
        public static bool LinearRegression(double[] day, double[] dax, int iStart, int iEnd,
        out double da, out double db, out double dr, out int iN,
        out double dyAve, out double dxAve, out double dystdev, out double dxstdev) {
            bool bResult = false;
            da = double.NegativeInfinity;
            db = double.NegativeInfinity;
            dr = double.NegativeInfinity;
            dyAve = double.NegativeInfinity;
            dxAve = double.NegativeInfinity;
            dystdev = double.NegativeInfinity;
            dxstdev = double.NegativeInfinity;
            double dxx = 0, dyy = 0, dx = 0, dy = 0, dxy = 0, d;
            // A single point (iStart = iEnd) makes d zero, so at least two distinct x values are
            // needed.
            iN = iEnd - iStart + 1;
            for (int i = iStart; i <= iEnd; i++) {
                dxx += dax[i] * dax[i];
                dyy += day[i] * day[i];
                dy += day[i];
                dx += dax[i];
                dxy += dax[i] * day[i];
            }
            d = iN * dxx - dx * dx;
            if (d == 0) {
                bResult = false;
            }
            else {
                // da and db are set before the correlation check. When all y values are equal (dys
                // = 0), the method returns false, yet da and db still hold the fitted flat line.
                da = (dxx * dy - dx * dxy) / d;
                db = (iN * dxy - dx * dy) / d;
                // These are the sums of squared deviations of x and of y and the sum of cross
                // products, derived from the raw sums.
                double dxs = dxx - dx * dx / iN;
                double dys = dyy - dy * dy / iN;
                double dsp = dxy - (dx * dy) / iN;
                if (Math.Sqrt(dxs * dys) == 0) {
                    bResult = false;
                }
                else {
                    dr = dsp / Math.Sqrt(dxs * dys);
                    dyAve = dy / iN;
                    dxAve = dx / iN;
                    dystdev = Math.Sqrt(dys / iN);
                    dxstdev = Math.Sqrt(dxs / iN);
                    bResult = true;
                }
            }
            return bResult;
        }
        /// <summary>
        /// Returns the slope, or NaN when the fit fails, including when all y values are equal.
        /// </summary>
        public static double GetLinearSlope(ArrayList aly, ArrayList alx) {
            double dResult = double.NaN;
            double da, db, dr, dyAve, dxAve, dystdev, dxstdev;
            int iN;
            
            if(LinearRegression(aly,alx,out da,out db, out dr, out iN, out dyAve, out dxAve, out dystdev, out dxstdev)){
                dResult = db;
            }
            return dResult;
        }
        /// <summary>
        ///send in 2 array and a time interval so that the function will
        ///be able to calculate the coefficient of a slope
        ///esxample: at=50, bt=130;at-bt=80=iNumSteps=time interval time..
        ///then the function will compare at in temperature array and bt in 
        ///flow array...
        /// </summary>
        public static bool XCorrelationCoefficient(ArrayList alf, ArrayList alg, int it, out double dCoefficient, out double dSlope) {
            // Pairs alf[i] with alg[i + it] and regresses those alg values (as y) on alf (as x).
            // Five points with it = 2 give the pairs (f0, g2), (f1, g3), (f2, g4). it must not be
            // negative, and it ≥ Count leaves no pairs, so the result is false.
            bool bResult = false;
            dCoefficient = double.NegativeInfinity;
            dSlope = double.NegativeInfinity;

            if (alf.Count == alg.Count) {
                ArrayList alCurrent = new ArrayList();
                ArrayList alAdverse = new ArrayList();
                for (int i = 0; i < alf.Count - it; i++) {
                    alCurrent.Add(alf[i]);
                    alAdverse.Add(alg[i + it]);
                }
                double dyAve, dxAve, dystdev, dxstdev, da, db, dr;
                int iN;
                if (alCurrent.Count > 0 && alAdverse.Count > 0 && HMath.LinearRegression(alAdverse, alCurrent, out da, out db, out dr, out iN, out dyAve, out dxAve, out dystdev, out dxstdev)) {
                    dCoefficient = dr;
                    dSlope = db;
                    bResult = true;
                }
            }
            else {
                MessageBox.Show("alf and alg are different in size in function XCorrelationCoefficient()");
            }
            return bResult;
        }


        /// <summary>
        /// calculates the average of an arraylist
        /// </summary>
        public static double AVG(ArrayList al) {
            double dResult = double.NegativeInfinity;
            try {
                double dVal = 0.0;
                int iN = 0;
                if (al.Count > 0) {
                    foreach (Object o in al) {
                        try {
                            dVal += Convert.ToDouble(o);
                            iN++;
                        }
                        catch (Exception e) {
                            MessageBox.Show(e.Message + " in function AVG()");
                        }
                    }
                    dResult = dVal / iN;

                }
            }
            catch (SystemException e) {
                MessageBox.Show(e.Message);
            }
            return dResult;
        }
        public static double STDEV(ArrayList al) {
            // Population standard deviation around AVG: {2, 4} gives mean 3 and √((1 + 1)/2) = 1.
            // Lists of zero or one element return 0.0, because dSum is copied to the result either
            // way.
            double dResult = double.NegativeInfinity;
            double dSum = 0.0;
            int iN = 0;
            try {
                if (al.Count > 1) {
                    double dAVG = HMath.AVG(al);
                    foreach (Object o in al) {
                        try {
                            dSum += (Convert.ToDouble(o) - dAVG) * (Convert.ToDouble(o) - dAVG);
                            iN++;
                        }
                        catch (Exception e) {
                            MessageBox.Show(e.Message + " in function STDEV()");
                        }
                    }
                    dSum = Math.Sqrt(dSum / iN);
                }
                dResult = dSum;
            }
            catch { }
            return dResult;
        }
        /// <summary>
        /// Interpolates additional data.  
        /// If error, returns double.NegativeInfinity
        /// </summary>
        public static double Interpolate(double dx, ArrayList alx, ArrayList aly, int iDegree) {
            // Unequal lengths or fewer than two points return NegativeInfinity without a message.
            double dResult = double.NegativeInfinity;
            double[] dax = new double[alx.Count];
            double[] day = new double[aly.Count];
            if (alx.Count == aly.Count && alx.Count > 1) {
                for (int i = 0; i < alx.Count; i++) {
                    dax[i] = Convert.ToDouble(alx[i]);
                    day[i] = Convert.ToDouble(aly[i]);
                }
                dResult = HMath.Interpolate(dx, dax, day, iDegree, alx.Count);
            }
            return dResult;
        }
        /// <summary>
        /// Interpolates additional data.  
        /// If error, returns double.NegativeInfinity
        /// </summary>
        public static double Interpolate(double dx, double[] pdx, double[] pdy, int iDegree, int iSize) {
            int iDS, iS, iE, iDir;

            double dDist, dMDist;
            double dRV = double.NegativeInfinity;

            // The window holds iDegree + 1 points, capped at iSize. Degree 0 gives one point, so
            // no interpolation takes place.
            iDS = iDegree + 1;
            iDS = Math.Min(iDS, iSize);
            if (iDS <= 1) {
                MessageBox.Show("Interpolation size <= 1 in Interpolate()");
            }
            else {
                iS = 0;
                iE = iS + iDS - 1;

                // The direction is taken from the first and last x only. Equal end values return
                // NegativeInfinity.
                if (pdx[iSize - 1] > pdx[0]) {
                    iDir = 1;
                }
                else if (pdx[iSize - 1] < pdx[0]) {
                    iDir = -1;
                }
                else {
                    MessageBox.Show("x array error in Interpolate()");
                    return dRV;
                }
                // Slides the window forward until its last x reaches dx in the array's direction,
                // or until the window hits the end of the array. A dx beyond the last x is
                // therefore extrapolated from the final points.
                while ((pdx[iE] * iDir) < (dx * iDir) && iE < iSize - 1) {
                    iE++;
                    iS++;
                }
                // dMDist is |(x_end − dx) − (dx − x_start)|, which is zero when dx sits midway.
                // The window keeps moving while this value does not grow, so ties move it forward.
                // Example x = 0..4, degree 1, dx = 2.5: the first loop stops at (2, 3) with
                // distance 0, and (3, 4) would give 2, so (2, 3) is kept.
                dMDist = Math.Abs(pdx[iE] - dx - (dx - pdx[iS]));
                while (iE < iSize - 1) {
                    dDist = Math.Abs(pdx[iE + 1] - dx - (dx - pdx[iS + 1]));
                    if (dDist > dMDist) {
                        break;
                    }
                    else {
                        dMDist = dDist;
                        iE++;
                        iS++;
                    }
                }
                double[] pddx = new double[iDS];
                double[] pddy = new double[iDS];
                for (int j = 0; j < iDS; j++) {
                    pddx[j] = pdx[iS + j];
                    pddy[j] = pdy[iS + j];
                }
                dRV = HMath.LagrangeInterpolate(dx, pddx, pddy, iDS);
            }
            return dRV;
        }
        /// <summary>
        /// Interpolates extra data points
        /// </summary>
        public static double LagrangeInterpolate(double dx, double[] pdx, double[] pdy, int iSize) {
            // Sums pdy[j] times ∏(dx − pdx[k])/(pdx[j] − pdx[k]) over k ≠ j for the first iSize
            // points. Equal x values return NegativeInfinity. Example (2, 4) and (3, 9) at dx =
            // 2.5: both weights are 0.5, giving 6.5.
            int k, j;
            double dRV = 0.0;
            for (j = 0; j < iSize; j++) {
                double dF = 1.0;
                for (k = 0; k < iSize; k++) {
                    if (k != j) {
                        if ((pdx[j] - pdx[k]) == 0) {
                            MessageBox.Show("Dividing with zero");
                            return double.NegativeInfinity;
                        }
                        else {
                            dF *= (dx - pdx[k]) / (pdx[j] - pdx[k]);
                        }
                    }
                }
                dRV = dRV + pdy[j] * dF;
            }
            return dRV;
        }
    }
}
