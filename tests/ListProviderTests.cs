/*
 * Checks how ListProvider shapes fields from the list it wraps and reads them through ChartReader.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using ChartFX.WinForms.DataProviders;
using ChartFX.WinForms.Internal;
using Xunit;

namespace ChartFX.WinForms.Data.Tests
{
	public class ListProviderTests
	{
		[Fact]
		public void ListOfListsGivesAFieldEachAndReadsNullPastTheEndOfAShorterList()
		{
			// A list of lists gives one field per inner list, numbered from Field1. Rows run to
			// the longest list, here four, and the shorter list reads null past its end.
			IDataProvider provider = new ListProvider(new ArrayList { new object[] { null, DBNull.Value, 1.5, 2.5 }, new[] { "a" } });

			PropertyDescriptorCollection fields = provider.GetItemProperties();
			var rows = ChartReader.Read(provider);

			Assert.Equal(new[] { "Field1", "Field2" }, fields.Cast<PropertyDescriptor>().Select(field => field.Name));
			// Field1 is typed double although its first items are null and DBNull, so the type
			// comes from a value that is neither.
			Assert.Equal(new[] { typeof(double), typeof(string) }, fields.Cast<PropertyDescriptor>().Select(field => field.PropertyType));
			Assert.Equal(new object[] { null, DBNull.Value, 1.5, 2.5 }, rows.Select(row => row["Field1"]));
			Assert.Equal(new object[] { "a", null, null, null }, rows.Select(row => row["Field2"]));
		}

		[Fact]
		public void ListOfPrimitivesGivesField0AndListOfObjectsItsProperties()
		{
			// Primitive items give one field, Field0, of the item type, while other objects give
			// one field per property.
			IDataProvider primitives = new ListProvider(new[] { 3, 4 });
			IDataProvider objects = new ListProvider(new[] { new Sale { Region = "North", Amount = 10 }, new Sale { Region = "South", Amount = 20 } });

			Assert.Equal(typeof(int), primitives.GetItemProperties()["Field0"].PropertyType);
			Assert.Equal(new object[] { 3, 4 }, ChartReader.Read(primitives).Select(row => row["Field0"]));
			var rows = ChartReader.Read(objects);
			Assert.Equal(new object[] { "North", "South" }, rows.Select(row => row["Region"]));
			Assert.Equal(new object[] { 10.0, 20.0 }, rows.Select(row => row["Amount"]));
		}
	}
}
