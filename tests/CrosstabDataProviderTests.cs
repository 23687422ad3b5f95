/*
 * Checks that CrosstabDataProvider pivots rows from a ListProvider into one row per cell, reading
 * it through ChartReader as the chart would: series are numbered by column heading and points by
 * row heading. The expected strings follow ReadCrosstab's "series:point:label=value~fromValue"
 * shape, with the series names from PostColumnItems after the bar. Other tests cover the required
 * field maps, refused row headings, date and multi-heading labels, DataChanged being passed on
 * across a change of source, and conversion to an InstanceDescriptor for the designer.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Linq;
using ChartFX.WinForms.DataProviders;
using ChartFX.WinForms.Internal;
using Xunit;

namespace ChartFX.WinForms.Data.Tests
{
	/// <summary>
	/// Row type whose public properties ListProvider exposes as the fields Region, Month, Day and
	/// Amount.
	/// </summary>
	public class Sale
	{
		public string Region { get; set; }
		public string Month { get; set; }
		public DateTime Day { get; set; }
		public double Amount { get; set; }
	}

	public class CrosstabDataProviderTests
	{
		/// <summary>
		/// Shared map: Region gives the series, Month the point and Amount the value. ReadCrosstab
		/// copies it into a new FieldMapCollection on each call.
		/// </summary>
		private static readonly FieldMap[] RegionMonthAmount =
		{
			new FieldMap("Region", FieldUsage.ColumnHeading), new FieldMap("Month", FieldUsage.RowHeading), new FieldMap("Amount", FieldUsage.Value)
		};

		private static ListProvider Sales(params Sale[] sales)
		{
			return new ListProvider(sales);
		}

		private static Sale NewSale(string region, string month, double amount)
		{
			// Day is the same in every sale so the date tests can compare against it; only region,
			// month and amount vary.
			return new Sale { Region = region, Month = month, Day = new DateTime(2024, 1, 31), Amount = amount };
		}

		[Fact]
		public void PivotsRegionsIntoSeriesAndMonthsIntoPoints()
		{
			CrosstabDataProvider crosstab = new CrosstabDataProvider(Sales(
				NewSale("North", "Jan", 10), NewSale("South", "Jan", 20), NewSale("North", "Feb", 30), NewSale(null, "Feb", 40)));

			// Series follow the first appearance of each region: North is 0, South is 1, and the
			// null region gets 2, named Other. Points follow months, so both Feb rows get point 1
			// whatever their series.
			Assert.Equal("0:0:Jan=10 1:0:Jan=20 0:1:Feb=30 2:1:Feb=40 | North,South,Other", ChartReader.ReadCrosstab(crosstab, RegionMonthAmount));
		}

		[Theory]
		[InlineData(RowHeadingSettings.Auto, "XValue")]
		[InlineData(RowHeadingSettings.DatesAsLabels, "Label")]
		public void DateRowHeadingGivesXValuesUnlessDatesAsLabels(RowHeadingSettings settings, string field)
		{
			IDataProviderEx crosstab = new CrosstabDataProvider(Sales(NewSale("North", "Jan", 10))) { RowHeadingSettings = settings };
			FieldMapCollection maps = ChartReader.FieldMaps(
				new FieldMap("Region", FieldUsage.ColumnHeading), new FieldMap("Day", FieldUsage.RowHeading), new FieldMap("Amount", FieldUsage.Value));

			// Index 3 of the transformed maps is the label field, which ReadCrosstab also relies
			// on. A DateTime row heading becomes XValue under Auto and Label under DatesAsLabels,
			// and the row carries the raw DateTime under that name.
			Assert.Equal(field, crosstab.TransformFieldMap(maps)[3].Name);
			Assert.Equal(new DateTime(2024, 1, 31), ChartReader.Read(crosstab)[0][field]);
		}

		[Fact]
		public void SeveralRowHeadingsJoinIntoOneLabel()
		{
			CrosstabDataProvider crosstab = new CrosstabDataProvider(Sales(NewSale("North", "Jan", 10)))
			{
				Separator = " / ", DateFormat = "MMMM yyyy", Culture = new CultureInfo("fr-FR")
			};

			// Two row headings give one label: Month as it stands, then Day formatted with
			// DateFormat in the French culture, hence the French month name, joined by Separator.
			Assert.Equal("0:0:Jan / janvier 2024=10 | North", ChartReader.ReadCrosstab(crosstab,
				new FieldMap("Region", FieldUsage.ColumnHeading), new FieldMap("Month", FieldUsage.RowHeading),
				new FieldMap("Day", FieldUsage.RowHeading), new FieldMap("Amount", FieldUsage.Value)));
		}

		[Fact]
		public void CompressedXValuesNumbersPointsWithinEachSeriesAgainOnEachRead()
		{
			CrosstabDataProvider crosstab = new CrosstabDataProvider(Sales(NewSale("North", "Jan", 10), NewSale("South", "Feb", 20), NewSale("North", "Mar", 30)))
			{
				RowHeadingSettings = RowHeadingSettings.CompressedXValues
			};
			// With CompressedXValues, points count within each series: South's Feb is point 0 of
			// series 1, and North's Mar is point 1 of series 0, not 2.
			string expected = "0:0:Jan=10 1:0:Feb=20 0:1:Mar=30 | North,South";

			Assert.Equal(expected, ChartReader.ReadCrosstab(crosstab, RegionMonthAmount));
			// Reading again must give the same numbers, so the per-series counts restart on each
			// read instead of carrying over.
			Assert.Equal(expected, ChartReader.ReadCrosstab(crosstab, RegionMonthAmount));
		}

		[Fact]
		public void MissingValuesAndFromValuesReadNull()
		{
			ListProvider lists = new ListProvider(new ArrayList
			{
				new[] { "North", "North", "North" }, new[] { "Jan", "Feb", "Mar" }, new object[] { 1.0, null, 3.0 }, new object[] { 0.5, 1.5 }
			});

			// Field3 holds a null and Field4 is one item short, so Feb's value and Mar's fromValue
			// read null and print empty. The fourth map adds the ~fromValue part.
			Assert.Equal("0:0:Jan=1~0.5 0:1:Feb=~1.5 0:2:Mar=3~ | North", ChartReader.ReadCrosstab(new CrosstabDataProvider(lists),
				new FieldMap("Field1", FieldUsage.ColumnHeading), new FieldMap("Field2", FieldUsage.RowHeading),
				new FieldMap("Field3", FieldUsage.Value), new FieldMap("Field4", FieldUsage.FromValue)));
		}

		[Fact]
		public void ANewDataSourceIsRead()
		{
			IDataProviderEx crosstab = new CrosstabDataProvider { DataSource = Sales(NewSale("North", "Jan", 10)) };
			ChartReader.ReadCrosstab(crosstab, RegionMonthAmount);
			// After SetDataSource the next read sees only the new rows, with series numbered again
			// from zero.
			crosstab.SetDataSource(Sales(NewSale("South", "Feb", 20)));

			Assert.Equal("0:0:Feb=20 | South", ChartReader.ReadCrosstab(crosstab, RegionMonthAmount));
		}

		[Theory]
		[InlineData(FieldUsage.RowHeading, "No field is mapped as RowHeading.")]
		[InlineData(FieldUsage.ColumnHeading, "No field is mapped as ColumnHeading.")]
		[InlineData(FieldUsage.Value, "No field is mapped as Value.")]
		public void RefusesAFieldMapWithoutAHeadingOrValue(FieldUsage missing, string message)
		{
			IDataProviderEx crosstab = new CrosstabDataProvider(Sales(NewSale("North", "Jan", 10)));
			// Drops only the usage under test and keeps the other two maps.
			FieldMapCollection maps = ChartReader.FieldMaps(RegionMonthAmount.Where(map => map.Usage != missing).ToArray());

			// The refusal is a plain Exception, not a subclass, since Assert.Throws matches the
			// exact type.
			Assert.Equal(message, Assert.Throws<Exception>(() => crosstab.TransformFieldMap(maps)).Message);
		}

		[Theory]
		[InlineData(false, "Every row needs a row heading.")]
		[InlineData(true, "A row heading cannot be DBNull.")]
		public void RefusesARowWithoutRowHeading(bool dbNull, string message)
		{
			// One-item lists in which the row heading is null or DBNull; the read throws a message
			// that tells the two cases apart.
			ListProvider lists = new ListProvider(new ArrayList { new[] { "North" }, new[] { dbNull ? DBNull.Value : null }, new[] { 1.0 } });

			Assert.Equal(message, Assert.Throws<Exception>(() => ChartReader.ReadCrosstab(new CrosstabDataProvider(lists),
				new FieldMap("Field1", FieldUsage.ColumnHeading), new FieldMap("Field2", FieldUsage.RowHeading), new FieldMap("Field3", FieldUsage.Value))).Message);
		}

		/// <summary>
		/// Provider with no rows that raises DataChanged on demand, so the test exercises only how
		/// the crosstab passes the event on.
		/// </summary>
		private sealed class ChangingProvider : IDataProvider
		{
			public event DataChangedEventHandler DataChanged;

			public void Change()
			{
				if (DataChanged != null)
					DataChanged(this, new DataChangedEventArgs());
			}

			public object Current { get { return null; } }
			public PropertyDescriptorCollection GetItemProperties() { return PropertyDescriptorCollection.Empty; }
			public int Position { get; set; }
			public int Count { get { return 0; } }
			public bool MoveNext() { return false; }
			public DataProviderFlags Flags { get { return DataProviderFlags.DataChangedEvent; } }
		}

		[Fact]
		public void PassesDataChangedOnFromItsCurrentSource()
		{
			ChangingProvider source = new ChangingProvider();
			CrosstabDataProvider crosstab = new CrosstabDataProvider(source);
			int changes = 0;
			((IDataProvider)crosstab).DataChanged += (sender, e) => { Assert.Same(crosstab, sender); changes++; };

			// Raised on the current source, so it reaches the handler with the crosstab as sender.
			source.Change();
			crosstab.DataSource = new ChangingProvider();
			// Once DataSource is replaced, the old source's events no longer reach the crosstab's
			// handlers, so the count stays at one.
			source.Change();

			Assert.Equal(1, changes);
		}

		[Fact]
		public void ConvertsToAnInstanceDescriptorOfTheParameterlessConstructor()
		{
			CrosstabDataProvider crosstab = new CrosstabDataProvider();
			TypeConverter converter = TypeDescriptor.GetConverter(crosstab);

			// The converter describes the provider by its parameterless constructor with no
			// arguments and exposes its properties, such as RowHeadingSettings, to be set one by
			// one.
			InstanceDescriptor descriptor = (InstanceDescriptor)converter.ConvertTo(crosstab, typeof(InstanceDescriptor));
			Assert.Equal(typeof(CrosstabDataProvider).GetConstructor(Type.EmptyTypes), descriptor.MemberInfo);
			Assert.Empty(descriptor.Arguments);
			Assert.True(converter.GetPropertiesSupported());
			Assert.NotNull(converter.GetProperties(crosstab).Find("RowHeadingSettings", false));
		}
	}
}
