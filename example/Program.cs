// Does the chart's part of reading a provider: ChartFX, which reads them in a real program, is not here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using ChartFX.WinForms;
using ChartFX.WinForms.DataProviders;
using ChartFX.WinForms.Internal;

namespace ChartFX.WinForms.Data.Example
{
	/// <summary>
	/// Prints the rows of an XML file read by <see cref="XmlDataProvider"/> and, given a column-heading,
	/// a row-heading and a value field, the grid of a <see cref="CrosstabDataProvider"/> over it.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Usage: Example FILE [COLUMNHEADING ROWHEADING VALUE]
		/// </summary>
		public static void Main(string[] args)
		{
			XmlDataProvider xml = new XmlDataProvider();
			xml.Load(args[0]);
			IDataProvider provider = xml;
			PropertyDescriptorCollection fields = provider.GetItemProperties();
			Console.WriteLine(string.Join("\t", fields.Cast<PropertyDescriptor>().Select(field => field.DisplayName)));
			provider.Position = -1;
			while (provider.MoveNext())
			{
				object row = provider.Current;
				Console.WriteLine(string.Join("\t", fields.Cast<PropertyDescriptor>().Select(field => Format(field.GetValue(row)))));
			}
			if (args.Length < 4)
				return;

			IDataProviderEx crosstab = new CrosstabDataProvider(xml);
			FieldMapCollection fieldMaps = new FieldMapCollection();
			fieldMaps.Add(new FieldMap(args[1], FieldUsage.ColumnHeading));
			fieldMaps.Add(new FieldMap(args[2], FieldUsage.RowHeading));
			fieldMaps.Add(new FieldMap(args[3], FieldUsage.Value));
			Dictionary<FieldUsage, string> names = crosstab.TransformFieldMap(fieldMaps).ToDictionary(map => map.Usage, map => map.Name);
			fields = crosstab.GetItemProperties();
			PropertyDescriptor series = fields[names[FieldUsage.ColumnHeading]];
			PropertyDescriptor point = fields[names[FieldUsage.RowHeading]];
			PropertyDescriptor value = fields[names[FieldUsage.Value]];
			PropertyDescriptor label = fields[names.ContainsKey(FieldUsage.Label) ? names[FieldUsage.Label] : names[FieldUsage.XValue]];

			List<object> labels = new List<object>();
			Dictionary<(int, int), object> values = new Dictionary<(int, int), object>();
			crosstab.Position = -1;
			while (crosstab.MoveNext())
			{
				object row = crosstab.Current;
				int p = (int)point.GetValue(row);
				while (labels.Count <= p)
					labels.Add(null);
				labels[p] = label.GetValue(row);
				values[((int)series.GetValue(row), p)] = value.GetValue(row);
			}
			PropertyDescriptorCollection seriesNames = crosstab.PostColumnItems();
			Console.WriteLine();
			Console.WriteLine("\t" + string.Join("\t", seriesNames.Cast<PropertyDescriptor>().Select(name => name.Name)));
			for (int p = 0; p < labels.Count; p++)
			{
				IEnumerable<string> cells = Enumerable.Range(0, seriesNames.Count).Select(s => Format(values.GetValueOrDefault((s, p))));
				Console.WriteLine(Format(labels[p]) + "\t" + string.Join("\t", cells));
			}
		}

		private static string Format(object value)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
