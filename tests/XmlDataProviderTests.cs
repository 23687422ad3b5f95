/*
 * Checks how XmlDataProvider reads DATA documents: COLUMN elements declare each field's NAME, TYPE
 * and optional DESCRIPTION, and ROW elements hold the values as attributes or child elements. Data
 * loads from a string, a stream, a node list, an XPath selection or a list of nodes, and fields
 * can come from the Columns collection instead of COLUMNS. The last test fixes the errors
 * GetItemProperties raises for bad or missing column definitions.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using ChartFX.WinForms.DataProviders;
using ChartFX.WinForms.Internal;
using Xunit;

namespace ChartFX.WinForms.Data.Tests
{
	public class XmlDataProviderTests
	{
		[Fact]
		public void ReadsTypedAttributesWithDisplayNamesAndMissingValuesAsNull()
		{
			XmlDataProvider xml = new XmlDataProvider();
			// TYPE names match regardless of case. Each maps to the type the assert expects:
			// Integer to int, Short to short, Float to float, Byte to byte and Date to DateTime.
			xml.LoadXml(@"<DATA><COLUMNS>
				<COLUMN NAME='Name' TYPE='string'/><COLUMN NAME='Count' TYPE='INTEGER' DESCRIPTION='How many'/>
				<COLUMN NAME='Price' TYPE='Double'/><COLUMN NAME='Day' TYPE='Date'/><COLUMN NAME='Open' TYPE='Boolean'/>
				<COLUMN NAME='Small' TYPE='Short'/><COLUMN NAME='Ratio' TYPE='Float'/><COLUMN NAME='Level' TYPE='Byte'/></COLUMNS>
				<ROW Name='a' Count='3' Price='1.5' Day='1/31/2024' Open='true' Small='-2' Ratio='0.25' Level='7'/><ROW Name='b'/></DATA>");
			IDataProvider provider = xml;

			PropertyDescriptorCollection fields = provider.GetItemProperties();
			var rows = ChartReader.Read(provider);

			Assert.Equal("How many", fields["Count"].DisplayName);
			Assert.Equal(new object[] { "a", 3, 1.5, new DateTime(2024, 1, 31), true, (short)-2, 0.25f, (byte)7 }, rows[0].Values);
			// The second ROW has only Name, so every other field reads null, not a default value.
			Assert.Equal(new object[] { "b", null, null, null, null, null, null, null }, rows[1].Values);
		}

		[Fact]
		public void ReadsChildElementsWithCultureUnlessRowsAsElementsIsSetOff()
		{
			XmlDataProvider xml = new XmlDataProvider();
			xml.Load(new MemoryStream(Encoding.UTF8.GetBytes(@"<DATA><COLUMNS><COLUMN NAME='Price' TYPE='Double'/><COLUMN NAME='Day' TYPE='Date'/></COLUMNS>
				<ROW Price='2,5'><Price>1,5</Price><Day>31.01.2024</Day></ROW></DATA>")));
			// Culture and DateFormat are set after Load and still apply, so values are parsed when
			// the rows are read.
			xml.Culture = new CultureInfo("de-DE");
			xml.DateFormat = "dd.MM.yyyy";

			// A child element wins over the attribute of the same name: Price reads 1,5 from the
			// element, not 2,5.
			Assert.Equal(new object[] { 1.5, new DateTime(2024, 1, 31) }, ChartReader.Read(xml).Single().Values);
			xml.RowsAsElements = false;
			// With RowsAsElements off only attributes count. Price 2,5 parses as 2.5 in de-DE, and
			// Day has no attribute, so it reads null.
			Assert.Equal(new object[] { 2.5, null }, ChartReader.Read(xml).Single().Values);
		}

		[Fact]
		public void ReadsHandedRowsWithColumnsOrTheirColumnsElement()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<DATA><COLUMNS><COLUMN NAME='A' TYPE='Integer'/></COLUMNS><ROW A='1' B='x'/><ROW A='2' B='y'/></DATA>");
			XmlDataProvider nodeList = new XmlDataProvider();
			// Columns added before Load decide the fields: A becomes long although COLUMNS says
			// Integer, and B, which COLUMNS lacks, gets the display name Bee.
			nodeList.Columns.Add(new XmlColumn("B", typeof(string), "Bee"));
			nodeList.Columns.Add(new XmlColumn("A", typeof(long)));
			nodeList.Load(doc.SelectNodes("/DATA/ROW"));
			XmlDataProvider navigators = new XmlDataProvider();
			// The selection includes the COLUMNS element, yet only the two ROW elements become
			// rows, and A takes its Integer type from COLUMNS.
			navigators.Load(doc.CreateNavigator().Select("/DATA/*"));
			XmlDataProvider nodesWithColumns = new XmlDataProvider();
			nodesWithColumns.Columns.Add(new XmlColumn("B", typeof(string)));
			nodesWithColumns.Load(doc.DocumentElement.ChildNodes.Cast<XmlNode>().ToList());

			Assert.Equal("Bee", ((IDataProvider)nodeList).GetItemProperties()["B"].DisplayName);
			var rows = ChartReader.Read(nodeList);
			Assert.Equal(new object[] { "x", "y" }, rows.Select(row => row["B"]));
			Assert.Equal(new object[] { 1L, 2L }, rows.Select(row => row["A"]));
			// A second read of the same provider returns equal rows.
			Assert.Equal(rows, ChartReader.Read(nodeList));
			Assert.Equal(new object[] { 1, 2 }, ChartReader.Read(navigators).Select(row => row["A"]));
			// The preset Columns limit every row to the single field B, even though the node list
			// also holds the COLUMNS element.
			Assert.Equal(new[] { "B" }, ChartReader.Read(nodesWithColumns).Select(row => row.Keys.Single()).Distinct());
		}

		[Theory]
		[InlineData("<DATA><COLUMNS><COLUMN NAME='A'/></COLUMNS></DATA>", "Every COLUMN element needs a NAME and a TYPE attribute.")]
		[InlineData("<DATA><COLUMNS><COLUMN NAME='A' TYPE='Money'/></COLUMNS></DATA>", "Unknown COLUMN TYPE: use String, Integer, Double, Short, Float, Boolean, Byte or Date.")]
		[InlineData("<DATA><ROW A='1'/></DATA>", "The XML data defines no columns.")]
		public void RefusesBadFields(string document, string message)
		{
			XmlDataProvider xml = new XmlDataProvider();
			xml.LoadXml(document);

			// Loading succeeds; each bad definition is reported only when the fields are asked
			// for.
			Assert.Equal(message, Assert.Throws<Exception>(() => ((IDataProvider)xml).GetItemProperties()).Message);
		}
	}
}
