using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using ChartFX.WinForms;
using ChartFX.WinForms.Internal;

namespace ChartFX.WinForms.Data.Tests
{
	/// <summary>
	/// Reads a provider as the chart does.
	/// </summary>
	internal static class ChartReader
	{
		/// <summary>
		/// GetItemProperties(), Position = -1, then MoveNext() and Current, each field read with GetValue(Current).
		/// </summary>
		public static List<Dictionary<string, object>> Read(IDataProvider provider)
		{
			PropertyDescriptorCollection fields = provider.GetItemProperties();
			List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
			// Position goes back to -1 before every read, so a provider can be read more than once
			// from its first row. The crosstab tests read the same provider twice.
			provider.Position = -1;
			while (provider.MoveNext())
			{
				object current = provider.Current;
				// Every field is read against the same Current row. ToDictionary throws if two
				// fields share a name.
				rows.Add(fields.Cast<PropertyDescriptor>().ToDictionary(field => field.Name, field => field.GetValue(current)));
			}
			return rows;
		}

		/// <summary>
		/// The chart's field maps.
		/// </summary>
		public static FieldMapCollection FieldMaps(params FieldMap[] maps)
		{
			FieldMapCollection fieldMaps = new FieldMapCollection();
			foreach (FieldMap map in maps)
				fieldMaps.Add(map);
			return fieldMaps;
		}

		/// <summary>
		/// Hands the field maps to the crosstab, reads its rows as "series:point:label=value" (with "~fromValue"
		/// when there is one), then names the series with PostColumnItems().
		/// </summary>
		public static string ReadCrosstab(IDataProviderEx crosstab, params FieldMap[] maps)
		{
			// The transformed maps are expected in the order series, point, value, label, and then
			// fromValue when one is mapped. The output puts the label before the value.
			string[] names = crosstab.TransformFieldMap(FieldMaps(maps)).Select(map => map.Name).ToArray();
			IEnumerable<string> rows = Read(crosstab).Select(row =>
				string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}={3}", row[names[0]], row[names[1]], row[names[3]], row[names[2]])
				+ (names.Length > 4 ? string.Format(CultureInfo.InvariantCulture, "~{0}", row[names[4]]) : ""));
			// PostColumnItems is called only after all rows are read, because the series are named
			// from those rows.
			string series = string.Join(",", crosstab.PostColumnItems().Cast<PropertyDescriptor>().Select(name => name.Name));
			return string.Join(" ", rows) + " | " + series;
		}
	}
}
