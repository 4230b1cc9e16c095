/*
 * Fixes the observable behaviour of the H helpers with small inputs and hand-computed results:
 * typed parsing, string splitting, regression, correlation and interpolation, parameter criteria,
 * stopping walls, the base-n digit counter, and the investment parsers that read figures from
 * table markup. Each test builds its own data, so none depends on another. The tests also fix each
 * helper's failure marker: false with NegativeInfinity for the regression routines,
 * NegativeInfinity for an empty AVG, NaN for GetLinearSlope and the financial parsers, and null
 * for an unknown parse type.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml;
using H;
using Xunit;

namespace CommonCS.Tests
{
    public class CoreHelpersTests
    {
        [Fact]
        public void DynamicParseByOdmType()
        {
            Assert.Equal(true, General.DynamicParse("True", "boolean"));
            Assert.Equal(42, General.DynamicParse("42", "integer"));
            // The expected text is made with ToString in the current culture, so the parse is
            // checked whatever decimal separator that culture uses.
            Assert.Equal(2.5, General.DynamicParse(2.5.ToString(), "double"));
            Assert.Equal(2.5f, General.DynamicParse(2.5f.ToString(), "float"));
            Assert.Equal(new DateTime(2010, 3, 4), General.DynamicParse(new DateTime(2010, 3, 4).ToString(), "date"));
            Assert.Equal("abc", General.DynamicParse("abc", "text"));
            // Type names match case-sensitively: "Integer" is unknown and gives null, while a
            // known name with unparseable text throws.
            Assert.Null(General.DynamicParse("42", "Integer"));
            Assert.Throws<FormatException>(() => General.DynamicParse("x", "integer"));
        }

        [Fact]
        public void HStringParsesAfterDelimitersAndFindsNumbers()
        {
            // The list starts with "old", and the assertion shows it is emptied first. Text before
            // the first delimiter ("a") and the empty piece between ",," are both dropped, which
            // leaves b and c.
            ArrayList al = new ArrayList { "old" };
            HString.ParseStringToList("a,b,,c", ",", al);
            Assert.Equal(new object[] { "b", "c" }, al.ToArray());
            HString.ParseStringToList("<>x<>y", "<>", al);
            Assert.Equal(new object[] { "x", "y" }, al.ToArray());
            // In "abc $.5" the '$' sits at index 4 and the '.' at 5, so the number is taken to
            // start at its decimal point and not at the currency sign.
            Assert.Equal(5, HString.IndexOfNum("abc $.5"));
            Assert.Equal(-1, HString.IndexOfNum("none"));
        }

        [Fact]
        public void LinearRegressionAndSlope()
        {
            double da, db, dr, dyAve, dxAve, dystdev, dxstdev;
            int iN;
            // Arguments are y first, then x. Since y = 1 + 2x exactly, the intercept is 1, the
            // slope 2 and r is 1. The deviations divide by n, so y's squared deviations 4+0+4 give
            // sqrt(8/3).
            Assert.True(HMath.LinearRegression(new ArrayList { 3.0, 5.0, 7.0 }, new ArrayList { 1.0, 2.0, 3.0 },
                out da, out db, out dr, out iN, out dyAve, out dxAve, out dystdev, out dxstdev));
            Assert.Equal(1.0, da, 10);
            Assert.Equal(2.0, db, 10);
            Assert.Equal(1.0, dr, 10);
            Assert.Equal(3, iN);
            Assert.Equal(5.0, dyAve, 10);
            Assert.Equal(2.0, dxAve, 10);
            Assert.Equal(Math.Sqrt(8.0 / 3), dystdev, 10);
            Assert.Equal(Math.Sqrt(2.0 / 3), dxstdev, 10);

            // An inclusive sub-range.
            Assert.True(HMath.LinearRegression(new double[] { 9, 2, 4, 6, 9 }, new double[] { 0, 1, 2, 3, 0 }, 1, 3,
                out da, out db, out dr, out iN, out dyAve, out dxAve, out dystdev, out dxstdev));
            // Only indices 1 to 3 are used: y 2,4,6 against x 1,2,3 gives slope 2 and intercept 0,
            // and the 9s at both ends are ignored.
            Assert.Equal(3, iN);
            Assert.Equal(2.0, db, 10);
            Assert.Equal(0.0, da, 10);

            Assert.Equal(-2.0, HMath.GetLinearSlope(new ArrayList { 6.0, 4.0, 2.0 }, new ArrayList { 1.0, 2.0, 3.0 }), 10);
            // Decimals, as a database gives them, and whole numbers are converted to doubles.
            Assert.Equal(-2.0, HMath.GetLinearSlope(new ArrayList { 6m, 4m, 2m }, new ArrayList { 1, 2, 3 }), 10);
        }

        [Fact]
        public void RegressionWithoutSpreadFails()
        {
            double da, db, dr, dyAve, dxAve, dystdev, dxstdev;
            int iN;
            // Every x equal: no slope.
            Assert.False(HMath.LinearRegression(new double[] { 1, 2, 3 }, new double[] { 5, 5, 5 }, 0, 2,
                out da, out db, out dr, out iN, out dyAve, out dxAve, out dystdev, out dxstdev));
            Assert.Equal(double.NegativeInfinity, db);
            // Constant y: a slope but no correlation coefficient.
            Assert.False(HMath.LinearRegression(new double[] { 4, 4, 4 }, new double[] { 1, 2, 3 }, 0, 2,
                out da, out db, out dr, out iN, out dyAve, out dxAve, out dystdev, out dxstdev));
            Assert.Equal(double.NegativeInfinity, dr);
            // GetLinearSlope signals a zero x spread with NaN, not with the NegativeInfinity that
            // LinearRegression uses.
            Assert.True(double.IsNaN(HMath.GetLinearSlope(new ArrayList { 1.0, 2.0 }, new ArrayList { 3.0, 3.0 })));
        }

        [Fact]
        public void CrossCorrelationWithShift()
        {
            double dCoefficient, dSlope;
            ArrayList alf = new ArrayList { 1.0, 2.0, 3.0, 4.0, 5.0 };
            ArrayList alg = new ArrayList { 0.0, 0.0, 2.0, 4.0, 6.0 };
            // With a shift of 2, f's values 1,2,3 line up with g's 2,4,6, so g = 2f exactly: the
            // coefficient is 1 and the slope 2.
            Assert.True(HMath.XCorrelationCoefficient(alf, alg, 2, out dCoefficient, out dSlope));
            Assert.Equal(1.0, dCoefficient, 10);
            Assert.Equal(2.0, dSlope, 10);
            // A shift equal to the list length leaves no pairs to compare.
            Assert.False(HMath.XCorrelationCoefficient(alf, alg, 5, out dCoefficient, out dSlope));
            Assert.Equal(double.NegativeInfinity, dCoefficient);
        }

        [Fact]
        public void AveragesAndPopulationDeviation()
        {
            // An int, a double and a numeric string are all converted: (2+4+3)/3 = 3.
            Assert.Equal(3.0, HMath.AVG(new ArrayList { 2, 4.0, "3" }));
            Assert.Equal(double.NegativeInfinity, HMath.AVG(new ArrayList()));
            // This is a population deviation: the mean is 3 and the squared deviations 1+1 are
            // divided by n = 2, which gives 1 (a sample deviation would give sqrt 2).
            Assert.Equal(1.0, HMath.STDEV(new ArrayList { 2.0, 4.0 }));
            Assert.Equal(0.0, HMath.STDEV(new ArrayList { 7.0 }));
        }

        [Fact]
        public void InterpolationPicksTheWindowAroundX()
        {
            ArrayList alx = new ArrayList { 0.0, 1.0, 2.0, 3.0, 4.0 };
            ArrayList aly = new ArrayList { 0.0, 1.0, 4.0, 9.0, 16.0 };
            // Here y = x squared. Order 2 reproduces the parabola exactly at 2.5 (6.25), while
            // order 1 averages the neighbours 4 and 9 (6.5).
            Assert.Equal(6.25, HMath.Interpolate(2.5, alx, aly, 2), 10);
            Assert.Equal(6.5, HMath.Interpolate(2.5, alx, aly, 1), 10);
            // Descending x works the same way.
            Assert.Equal(6.25, HMath.Interpolate(2.5, new ArrayList { 4.0, 3.0, 2.0, 1.0, 0.0 }, new ArrayList { 16.0, 9.0, 4.0, 1.0, 0.0 }, 2), 10);
            // A single point cannot be interpolated, so the result is the failure marker.
            Assert.Equal(double.NegativeInfinity, HMath.Interpolate(1.0, new ArrayList { 1.0 }, new ArrayList { 1.0 }, 1));
            // The line through (1,4) and (3,6) gives 5 at x = 2.
            Assert.Equal(5.0, HMath.LagrangeInterpolate(2.0, new double[] { 1, 3 }, new double[] { 4, 6 }, 2), 10);
        }

        [Fact]
        public void ParameterCriteriaAreOrdered()
        {
            ArrayList alValues = new ArrayList { (short)1, (short)3, (short)2 };
            Parameter p = new Parameter("X", 1f, 2f, 0.5f, 0, alValues);
            // The discrete values keep the order they were given in, so they are not sorted.
            Assert.Equal(new object[] { (short)1, (short)3, (short)2 }, p.alDiscreteValues.ToArray());

            // Negative criteria run upward from the smallest value: index 0 is 1 and index 2 is 3,
            // although the value list is 1,3,2. Positive criteria start from the largest value, 3.
            DiscreteStdParamCriterion first = (DiscreteStdParamCriterion)p.alNegativeCriteria[0];
            Assert.Equal("X <= 1", first.sCriterion);
            Assert.Equal(-1, first.iValue);
            Assert.Equal("X <= 3", ((DiscreteStdParamCriterion)p.alNegativeCriteria[2]).sCriterion);

            DiscreteStdParamCriterion top = (DiscreteStdParamCriterion)p.alPositiveCriteria[0];
            Assert.Equal("X >= 3", top.sCriterion);
            Assert.Equal(3, top.iValue);
            Assert.Equal("3", top.sAttribute);
        }

        /// <summary>
        /// A parameter with one discrete value and a chosen current value, used by the wall and
        /// counter tests.
        /// </summary>
        static Parameter NewParameter(short iCurrentValue)
        {
            Parameter p = new Parameter("P", 0, 0, 0, 0, new ArrayList { (short)1 });
            p.iCurrentValue = iCurrentValue;
            return p;
        }

        [Fact]
        public void StoppingWallsContainOnlyPointsWithinAWall()
        {
            StoppingWalls sw = new StoppingWalls();
            // With no walls, every point is outside.
            Assert.True(sw.IsOutsideWalls(new ArrayList { NewParameter(9) }));

            Parameter pa = NewParameter(3), pb = NewParameter(5);
            ArrayList alWall = new ArrayList { pa, pb };
            sw.AddWall(alWall);
            // The wall keeps the values it had when added.
            pb.iCurrentValue = 1;
            Assert.Equal(1, sw.GetWallCount());

            // In these cases a point is inside when each of its values is at most the matching
            // value of some wall: (3,5) fits the wall (3,5), but 6 exceeds 5.
            Assert.False(sw.IsOutsideWalls(new ArrayList { NewParameter(3), NewParameter(5) }));
            Assert.True(sw.IsOutsideWalls(new ArrayList { NewParameter(3), NewParameter(6) }));

            sw.AddWall(new ArrayList { NewParameter(9), NewParameter(0) });
            Assert.False(sw.IsOutsideWalls(new ArrayList { NewParameter(8), NewParameter(0) }));
            // The search wraps back to the first wall.
            Assert.False(sw.IsOutsideWalls(new ArrayList { NewParameter(1), NewParameter(2) }));
            // 10 exceeds the first value of both walls, 3 and 9.
            Assert.True(sw.IsOutsideWalls(new ArrayList { NewParameter(10), NewParameter(0) }));
        }

        [Fact]
        public void ParseFinancialFloatSuffixes()
        {
            // A float near 4.765e10 lies between 2^35 and 2^36, where neighbouring floats are 4096
            // apart, hence the 1e4 tolerance. The suffixes are case-insensitive ("1.2t"), and
            // surrounding spaces are trimmed.
            Assert.Equal(4.765e10, HInvestment.ParseFinancialFloat("47.65B"), 1e4);
            Assert.Equal(1.2e12, HInvestment.ParseFinancialFloat("1.2t"), 1e6);
            Assert.Equal(3.5e6f, HInvestment.ParseFinancialFloat(" 3.5M "));
            Assert.Equal(2000f, HInvestment.ParseFinancialFloat("2K"));
            // A percent sign divides by 100, so 12% becomes 0.12.
            Assert.Equal(0.12f, HInvestment.ParseFinancialFloat("12%"), 5);
            Assert.Equal(-7f, HInvestment.ParseFinancialFloat("-7"));
            Assert.True(float.IsNaN(HInvestment.ParseFinancialFloat("N/A")));
            Assert.True(float.IsNaN(HInvestment.ParseFinancialFloat("")));
        }

        [Fact]
        public void ColoursRunFromRedThroughNeutralToGreen()
        {
            // Red falls and green rises as the value moves from low through the midpoint to high:
            // 0 is pure red, 5 is about even, and 20 is clamped to pure green. At 7.5, halfway
            // from 5 to 10, red is halfway from 127 to 0 (64) and green halfway from 128 to 255
            // (191).
            Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0), HInvestment.GetColor(0f, 0f, 5f, 10f));
            Assert.Equal(System.Drawing.Color.FromArgb(127, 128, 0), HInvestment.GetColor(5f, 0f, 5f, 10f));
            Assert.Equal(System.Drawing.Color.FromArgb(0, 255, 0), HInvestment.GetColor(20f, 0f, 5f, 10f));
            Assert.Equal(System.Drawing.Color.FromArgb(64, 191, 0), HInvestment.GetColor(7.5f, 0f, 5f, 10f));

            Hashtable htParameters = new Hashtable();
            htParameters["PE"] = new LinearRegressionParameters(0, 1, 10, 0, 5);
            Hashtable htIndustry = new Hashtable();
            htIndustry["Tech"] = htParameters;
            // For the known industry, 9 and 11 fall on opposite sides and give red and green. An
            // unknown industry gives the fixed (128,128,0), which differs from GetColor's midpoint
            // (127,128,0).
            Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0), HInvestment.GetInvestmentColor(htIndustry, "Tech", "PE", 9f));
            Assert.Equal(System.Drawing.Color.FromArgb(0, 255, 0), HInvestment.GetInvestmentColor(htIndustry, "Tech", "PE", 11f));
            Assert.Equal(System.Drawing.Color.FromArgb(128, 128, 0), HInvestment.GetInvestmentColor(htIndustry, "Other", "PE", 11f));
        }

        [Fact]
        public void CounterOfParameterDigits()
        {
            ArrayList al = new ArrayList { NewParameter(0), NewParameter(0) };
            // al[0] is the low digit in base 3: (0,0) becomes (1,0), then (2,0), then it carries
            // to (0,1). Its total index is 0 + 1*3 = 3.
            Assert.True(HInvestment.Increase(ref al, 3));
            Assert.True(HInvestment.Increase(ref al, 3));
            Assert.True(HInvestment.Increase(ref al, 3));
            Assert.Equal(new[] { 0, 1 }, new[] { ((Parameter)al[0]).iDigit, ((Parameter)al[1]).iDigit });
            Assert.Equal(3, HInvestment.GetTotalIndex(ref al, 3));
            Assert.True(HInvestment.Decrease(ref al, 3));
            Assert.Equal(2, HInvestment.GetTotalIndex(ref al, 3));

            ((Parameter)al[0]).iDigit = 2; ((Parameter)al[1]).iDigit = 2;
            // At the top value (2,2), which is 2 + 2*3 = 8, Increase returns false and wraps to 0.
            // Decrease from 0 likewise returns false and wraps back to 8.
            Assert.False(HInvestment.Increase(ref al, 3));
            Assert.Equal(0, HInvestment.GetTotalIndex(ref al, 3));
            Assert.False(HInvestment.Decrease(ref al, 3));
            Assert.Equal(8, HInvestment.GetTotalIndex(ref al, 3));
        }

        [Fact]
        public void LogDateSkipsMorningsAndWeekends()
        {
            // Monday 9am counts for the Friday before.
            Assert.Equal(new DateTime(2010, 3, 5), HInvestment.GetLogDate(new DateTime(2010, 3, 8, 9, 0, 0)));
            // 2010-03-08 is a Monday. Its 9:00 time falls before the cutoff, but 10:30 is after it
            // and stays on the same day.
            Assert.Equal(new DateTime(2010, 3, 8), HInvestment.GetLogDate(new DateTime(2010, 3, 8, 10, 30, 0)));
            // A Saturday or Sunday counts for the Friday before.
            Assert.Equal(new DateTime(2010, 3, 5), HInvestment.GetLogDate(new DateTime(2010, 3, 6, 15, 0, 0)));
            Assert.Equal(new DateTime(2010, 3, 5), HInvestment.GetLogDate(new DateTime(2010, 3, 7, 15, 0, 0)));
        }

        [Fact]
        public void FloatFromTagReadsAccountingNumbers()
        {
            XmlDocument xd = new XmlDocument();
            xd.LoadXml("<tr><td>Cash</td><td>$(1,234)</td><td>56.5</td></tr>");
            // Cells are counted from 0. "$(1,234)" is read as -1234 in accounting style and
            // multiplied by 1000.
            Assert.Equal(-1234000f, HInvestment.GetFloatFromTag(xd.DocumentElement, 1, "td", 1000f));
            Assert.Equal(56.5f, HInvestment.GetFloatFromTag(xd.DocumentElement, 2, "td", 1f));
            // The label cell "Cash" is not a number, and index 9 is past the last cell, so both
            // give NaN.
            Assert.True(float.IsNaN(HInvestment.GetFloatFromTag(xd.DocumentElement, 0, "td", 1f)));
            Assert.True(float.IsNaN(HInvestment.GetFloatFromTag(xd.DocumentElement, 9, "td", 1f)));
        }

        [Fact]
        public void KeyStatisticsFieldsByType()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Ticker", typeof(string));
            dt.Columns.Add("MarketCap", typeof(float));
            dt.Columns.Add("Beta", typeof(float));
            dt.Columns.Add("FiscalYearEnds", typeof(DateTime));
            dt.Columns.Add("Sector", typeof(string));
            DataRow dr = dt.NewRow();
            dr["Ticker"] = "ABC";
            string sContent =
                "<tr><td class=\"yfnc_tablehead1\">Market Cap (intraday):</td><td class=\"yfnc_tabledata1\"><span id=\"x\">47.65B</span></td></tr>" +
                "<tr><td class=\"yfnc_tablehead1\">Beta:</td><td class=\"yfnc_tabledata1\">N/A</td></tr>" +
                "<tr><td class=\"yfnc_tablehead1\">Fiscal Year Ends:</td><td class=\"yfnc_tabledata1\">2010-06-30</td></tr>" +
                "<tr><td class=\"yfnc_tablehead1\">Sector:</td><td class=\"yfnc_tabledata1\">Technology</td></tr>";
            // The value is read from the data cell after the label, even inside a span, and is
            // converted by the given type: "47.65B" follows the suffix rules and becomes 4.765e10.
            HInvestment.UpdateKSField(sContent, "MarketCap", "Market Cap (intraday):", typeof(float), dr);
            // "N/A" in a float field leaves the new row's column null.
            HInvestment.UpdateKSField(sContent, "Beta", "Beta:", typeof(float), dr);
            HInvestment.UpdateKSField(sContent, "FiscalYearEnds", "Fiscal Year Ends:", typeof(DateTime), dr);
            HInvestment.UpdateKSField(sContent, "Sector", "Sector:", typeof(string), dr);
            // A label missing from the page leaves its field alone.
            HInvestment.UpdateKSField(sContent, "Beta", "Shares Short:", typeof(float), dr);
            Assert.Equal(4.765e10, (float)dr["MarketCap"], 1e4);
            Assert.True(dr.IsNull("Beta"));
            Assert.Equal(new DateTime(2010, 6, 30), dr["FiscalYearEnds"]);
            Assert.Equal("Technology", dr["Sector"]);
        }

        [Fact]
        public void QuoteFieldsFromTableRows()
        {
            string sContent = "<tr><td>Last Trade:</td><td>12.5</td></tr><tr><td>Change:</td><td>3.5 %</td></tr>" +
                "<tr><td>Trade Time:</td><td>2010-03-04 10:30</td></tr><tr><td>Exchange:</td><td>NYSE</td></tr>";
            Assert.Equal(12.5f, HInvestment.GetQuotesField(sContent, "Last Trade:"));
            // GetQuotesField ignores the trailing "%" and returns 3.5, unlike ParseFinancialFloat,
            // which would give 0.035.
            Assert.Equal(3.5f, HInvestment.GetQuotesField(sContent, "Change:"));
            // Text that is not a number gives NegativeInfinity, while GetQuotesStringField returns
            // the text itself.
            Assert.Equal(float.NegativeInfinity, HInvestment.GetQuotesField(sContent, "Exchange:"));
            Assert.Equal("NYSE", HInvestment.GetQuotesStringField(sContent, "Exchange:"));
            Assert.Equal(new DateTime(2010, 3, 4, 10, 30, 0), HInvestment.GetQuotesDateTimeField(sContent, "Trade Time:"));
        }
    }
}
