/*
 * Tests three XML helpers. FindFirstExhaustive searches an element tree by id. AddODMItemDefXML
 * turns a DataRowView of item metadata into ODM ItemDef, CodeList and MeasurementUnit elements.
 * XmlRedirectResolver loads referenced files from a set folder. NewItemRow builds the one-row
 * table each ODM test feeds in, and each test builds its own XML or temporary folder.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using H;
using Xunit;

namespace CommonCS.Tests
{
    public class XmlTests
    {
        [Fact]
        public void FindFirstExhaustivePrefersDirectChildren()
        {
            XElement xe = XElement.Parse(
                "<root><a id='x'><b id='target' n='deep'/></a><c id='target' n='direct'/><d><e><f id='only'/></e></d></root>");
            // Both b and c have id target, but c, a direct child of root, wins over b, nested in
            // an earlier sibling, so direct children are checked before deeper descendants; f,
            // three levels down, is still found.
            Assert.Equal("direct", (string)xe.FindFirstExhaustive("target").Attribute("n"));
            Assert.Equal("f", xe.FindFirstExhaustive("only").Name.LocalName);
            Assert.Null(xe.FindFirstExhaustive("missing"));
        }

        /// <summary>
        /// The columns are the cells AddODMItemDefXML reads, all strings; fill sets some, and the
        /// rest stay DBNull. DefaultView[0] gives the view row of the single row added.
        /// </summary>
        static DataRowView NewItemRow(Action<DataRow> fill)
        {
            DataTable dt = new DataTable();
            foreach (string sColumn in new[] { "OID", "Name", "DataType", "Description", "Question", "Length", "SASFieldName",
                "SDSVarName", "Origin", "Comment", "Units", "RangeCheck", "CodeList" })
            {
                dt.Columns.Add(sColumn, typeof(string));
            }
            DataRow dr = dt.NewRow();
            fill(dr);
            dt.Rows.Add(dr);
            return dt.DefaultView[0];
        }

        [Fact]
        public void AddODMItemDefWithUnitsRangeCheckAndCodeList()
        {
            XNamespace xn = "http://www.cdisc.org/ns/odm/v1.3";
            // The existing ItemDef and CodeList fix where new elements go: the new ItemDef follows
            // the last ItemDef and the new CodeList follows the last CodeList, as the OID order
            // asserted below shows.
            XElement xeMain = new XElement(xn + "ODM",
                new XElement(xn + "Study",
                    new XElement(xn + "BasicDefinitions"),
                    new XElement(xn + "MetaDataVersion",
                        new XElement(xn + "ItemDef", new XAttribute("OID", "IT.OLD")),
                        new XElement(xn + "CodeList", new XAttribute("OID", "CodeList.OLD")))));

            DataRowView drv = NewItemRow(dr =>
            {
                dr["OID"] = "IT.WEIGHT";
                dr["Name"] = "Weight";
                dr["DataType"] = "integer";
                dr["Description"] = "Body weight";
                dr["Length"] = "3";
                // A comma list; each unit, trimmed, becomes a MeasurementUnitRef whose OID is
                // Unit. followed by the unit name, so kg, g gives Unit.kg and Unit.g.
                dr["Units"] = "kg, g";
                // The RangeCheck cell holds XML. Value 1,,2 is split on commas with the empty part
                // dropped, giving check values 1 and 2. Action becomes the SoftHard attribute,
                // Unit a MeasurementUnitRef, and ErrorMessage a TranslatedText.
                dr["RangeCheck"] = "<RangeChecks><RangeCheck><Value>1,,2</Value><Unit>kg</Unit><ErrorMessage>Too low</ErrorMessage>" +
                    "<Comparator>IN</Comparator><Action>Soft</Action></RangeCheck></RangeChecks>";
                // Each CodeList entry becomes a CodeListItem with CodedValue and Decode, and
                // CodeListParameter supplies the new CodeList's DataType and SASFormatName. The
                // new CodeList's OID is CodeList. followed by the item OID.
                dr["CodeList"] = "<CodeLists><CodeList><Value>1</Value><Display>Light</Display></CodeList>" +
                    "<CodeList><Value>2</Value><Display>Heavy</Display></CodeList>" +
                    "<CodeListParameter><DataType>integer</DataType><SASFormatName>WT</SASFormatName></CodeListParameter></CodeLists>";
            });

            XML.AddODMItemDefXML(xn, xeMain, drv);

            XElement xeMDV = xeMain.Element(xn + "Study").Element(xn + "MetaDataVersion");
            Assert.Equal(new[] { "IT.OLD", "IT.WEIGHT", "CodeList.OLD", "CodeList.IT.WEIGHT" },
                xeMDV.Elements().Select(x => (string)x.Attribute("OID")).ToArray());

            XElement xeDef = xeMDV.Elements(xn + "ItemDef").Last();
            Assert.Equal("3", (string)xeDef.Attribute("Length"));
            // The Origin and Question cells stayed DBNull, so no attribute or element is written
            // for them.
            Assert.Null(xeDef.Attribute("Origin"));
            Assert.Null(xeDef.Element(xn + "Question"));
            Assert.Equal("Body weight", xeDef.Element(xn + "Description").Value);
            Assert.Equal(new[] { "Unit.kg", "Unit.g" },
                xeDef.Elements(xn + "MeasurementUnitRef").Select(x => (string)x.Attribute("MeasurementUnitOID")).ToArray());

            XElement xeRange = xeDef.Element(xn + "RangeCheck");
            Assert.Equal(new[] { "1", "2" }, xeRange.Elements(xn + "CheckValue").Select(x => x.Value).ToArray());
            Assert.Equal("IN", (string)xeRange.Attribute("Comparator"));
            Assert.Equal("Soft", (string)xeRange.Attribute("SoftHard"));
            Assert.Equal("Unit.kg", (string)xeRange.Element(xn + "MeasurementUnitRef").Attribute("MeasurementUnitOID"));
            Assert.Equal("Too low", xeRange.Element(xn + "ErrorMessage").Element(xn + "TranslatedText").Value);
            Assert.Equal("CodeList.IT.WEIGHT", (string)xeDef.Element(xn + "CodeListRef").Attribute("CodeListOID"));

            XElement xeBasic = xeMain.Element(xn + "Study").Element(xn + "BasicDefinitions");
            // A MeasurementUnit for g is added to BasicDefinitions, with the unit name as its
            // symbol text.
            Assert.Equal(new[] { "g" }, xeBasic.Elements(xn + "MeasurementUnit").Where(x => (string)x.Attribute("OID") == "Unit.g")
                .Select(x => x.Element(xn + "Symbol").Element(xn + "TranslatedText").Value).ToArray());

            XElement xeCodeList = xeMDV.Elements(xn + "CodeList").Last();
            Assert.Equal("integer", (string)xeCodeList.Attribute("DataType"));
            Assert.Equal("WT", (string)xeCodeList.Attribute("SASFormatName"));
            Assert.Equal(new[] { "1:Light", "2:Heavy" }, xeCodeList.Elements(xn + "CodeListItem")
                .Select(x => (string)x.Attribute("CodedValue") + ":" + x.Element(xn + "Decode").Value).ToArray());
        }

        [Fact]
        public void AddODMItemDefAppendsWhenThereIsNoCodeListAndIgnoresNull()
        {
            XNamespace xn = "http://www.cdisc.org/ns/odm/v1.3";
            XElement xeMain = new XElement(xn + "ODM", new XElement(xn + "Study",
                new XElement(xn + "BasicDefinitions"), new XElement(xn + "MetaDataVersion")));
            // A null row adds nothing. A row with only OID, Name and DataType gives an ItemDef
            // with no child elements, adds no CodeList or units, and is appended to an empty
            // MetaDataVersion.
            XML.AddODMItemDefXML(xn, xeMain, null);
            XML.AddODMItemDefXML(xn, xeMain, NewItemRow(dr => { dr["OID"] = "IT.A"; dr["Name"] = "A"; dr["DataType"] = "text"; }));
            XElement xeMDV = xeMain.Element(xn + "Study").Element(xn + "MetaDataVersion");
            Assert.Single(xeMDV.Elements());
            Assert.Empty(xeMDV.Element(xn + "ItemDef").Elements());
            Assert.Empty(xeMain.Element(xn + "Study").Element(xn + "BasicDefinitions").Elements());
        }

        [Fact]
        public void RedirectResolverReadsFromItsFolder()
        {
            // A uniquely named temp folder keeps runs apart.
            string sDir = Path.Combine(Path.GetTempPath(), "xmlredirect-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            File.WriteAllText(Path.Combine(sDir, "a.xsd"), "<schema/>");
            // The folder is given with and without a trailing separator, and both must resolve to
            // the same file.
            foreach (string sPath in new[] { sDir, sDir + "\\" })
            {
                XML.XmlRedirectResolver resolver = new XML.XmlRedirectResolver(sPath);
                // The base URI points elsewhere, yet the relative name resolves to the file in the
                // resolver's folder.
                Uri u = resolver.ResolveUri(new Uri("http://elsewhere.example/base/"), "a.xsd");
                Assert.Equal(Path.Combine(sDir, "a.xsd"), u.LocalPath);
                // GetEntity opens the resolved file as a Stream, which is read back to check its
                // content.
                using (StreamReader sr = new StreamReader((Stream)resolver.GetEntity(u, null, typeof(Stream))))
                {
                    Assert.Equal("<schema/>", sr.ReadToEnd());
                }
            }
            Directory.Delete(sDir, true);
        }
    }
}
