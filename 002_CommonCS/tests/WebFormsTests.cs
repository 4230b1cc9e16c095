/*
 * Exercises the Web Forms helpers of ControlUtility, HHTML and Web on controls built in memory,
 * with no running site. The tests cover grid column lookup by name, searches for a control and for
 * a menu item, trimming of a host name and reading a bare request. Each test builds its own
 * controls, so no state is shared.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using H;
using Xunit;

namespace CommonCS.Tests
{
    public class WebFormsTests
    {
        [Fact]
        public void GridViewColumnIndexFromBoundHeaderOrColumns()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Ticker");
            dt.Columns.Add("Price");
            dt.Rows.Add("ABC", "1");
            GridView gv = new GridView { DataSource = dt };
            gv.DataBind();
            // A grid bound straight to a DataTable generates its columns from the data, and the
            // name matches regardless of case: PRICE finds Price at index 1.
            Assert.Equal(1, ControlUtility.GetGridViewIndexFromColumnName(gv, "PRICE"));

            // With a DataSourceID and declared BoundFields, the index comes from the columns'
            // header text, again ignoring case.
            GridView gvWithSource = new GridView { DataSourceID = "odsPrices" };
            gvWithSource.Columns.Add(new BoundField { HeaderText = "Ticker" });
            gvWithSource.Columns.Add(new BoundField { HeaderText = "Volume" });
            Assert.Equal(1, ControlUtility.GetGridViewIndexFromColumnName(gvWithSource, "volume"));

            // A name found nowhere throws a plain Exception whose message names the column; a grid
            // with no columns and no data throws too.
            Exception e = Assert.Throws<Exception>(() => ControlUtility.GetGridViewIndexFromColumnName(gvWithSource, "Price"));
            Assert.Contains("Price", e.Message);
            Assert.Throws<Exception>(() => ControlUtility.GetGridViewIndexFromColumnName(new GridView(), "Price"));
        }

        /// <summary>
        /// page > panel > naming container > label, where FindControl on the page cannot see the
        /// label.
        /// </summary>
        static Control BuildNestedControls(out Label lblInner)
        {
            Page page = new Page();
            Panel pnl = new Panel { ID = "pnl" };
            UserControl uc = new UserControl { ID = "uc" };
            lblInner = new Label { ID = "lblTarget" };
            uc.Controls.Add(lblInner);
            pnl.Controls.Add(uc);
            page.Controls.Add(pnl);
            return page;
        }

        [Fact]
        public void FindControlExhaustiveReachesNestedNamingContainers()
        {
            Label lblInner;
            Control page = BuildNestedControls(out lblInner);
            // Page.FindControl stops at the UserControl, a naming container, and returns null.
            // Both exhaustive searches descend into it, return the same label object, and return
            // null when no ID matches.
            Assert.Null(page.FindControl("lblTarget"));
            Assert.Same(lblInner, HHTML.FindControlExhaustive(page, "lblTarget"));
            Assert.Same(lblInner, Web.FindControlExhaustive(page, "lblTarget"));
            Assert.Null(HHTML.FindControlExhaustive(page, "missing"));
            Assert.Null(Web.FindControlExhaustive(page, "missing"));
        }

        [Fact]
        public void MenuItemByValueSearchesTopLevelOnly()
        {
            Menu m = new Menu();
            MenuItem miHome = new MenuItem("Home", "home");
            miHome.ChildItems.Add(new MenuItem("Child", "child"));
            m.Items.Add(miHome);
            m.Items.Add(new MenuItem("Quotes", "quotes"));
            Assert.Equal("Quotes", HHTML.FindMenuItemControlByValue(m, "quotes").Text);
            // Only the menu's top-level Items are searched, so a child item's value is not found.
            Assert.Null(HHTML.FindMenuItemControlByValue(m, "child"));
        }

        [Fact]
        public void HostIPKeepsTheLastThreeParts()
        {
            // Four parts lose the first, so a.b.c.d gives b.c.d, while example.com, with fewer
            // parts, comes back unchanged.
            Assert.Equal("b.c.d", Web.GetHostIP("a.b.c.d"));
            Assert.Equal("example.com", Web.GetHostIP("example.com"));
        }

        [Fact]
        public void RequestDataIsNullWhenTheRequestCannotAnswer()
        {
            // A request built outside any application has no browser capabilities.
            HttpRequest request = new HttpRequest("page.aspx", "http://localhost/page.aspx", "a=1");
            // GetRequestData answers with null instead of throwing when the request cannot supply
            // its data.
            Assert.Null(Web.GetRequestData(request));
        }
    }
}
