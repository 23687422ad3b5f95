// Stand-in for the ChartFX chart (assembly ChartFX.WinForms), which hosts these providers and is not available:
// only the members that src/ calls, written from those callers.
using System;
using System.Collections.ObjectModel;
using ChartFX.WinForms.Internal;

namespace ChartFX.WinForms
{
	/// <summary>
	/// Stands in for the chart; the providers only pass it along.
	/// </summary>
	public class Chart
	{
	}

	/// <summary>
	/// How the chart uses a field.
	/// </summary>
	public enum FieldUsage
	{
		NotUsed,
		Value,
		FromValue,
		Label,
		XValue,
		RowHeading,
		ColumnHeading,
		Series,
		Point
	}

	/// <summary>
	/// Maps a field of the data source to its use in the chart.
	/// </summary>
	public class FieldMap
	{
		/// <summary>
		/// Creates a field map.
		/// </summary>
		/// <param name="name">The name of the field.</param>
		/// <param name="usage">How the chart uses the field.</param>
		public FieldMap(string name, FieldUsage usage)
		{
			this.Name = name;
			this.Usage = usage;
		}

		/// <summary>
		/// The name of the field.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// How the chart uses the field.
		/// </summary>
		public FieldUsage Usage { get; set; }
	}

	/// <summary>
	/// A collection of <see cref="FieldMap"/>.
	/// </summary>
	public class FieldMapCollection : Collection<FieldMap>
	{
		/// <summary>
		/// Determines whether the collection is null or holds no field map.
		/// </summary>
		public static bool IsNullOrEmpty(FieldMapCollection fieldMaps)
		{
			return fieldMaps == null || fieldMaps.Count == 0;
		}
	}

	/// <summary>
	/// The chart's data source settings.
	/// </summary>
	public static class DataSourceSettings
	{
		/// <summary>
		/// Returns the provider that reads the data source: the source itself when it is an <see cref="IDataProvider"/>.
		/// </summary>
		/// <exception cref="NotSupportedException">Any other source, which only the real chart reads.</exception>
		public static IDataProvider DetectDataProvider(object dataSource, Chart chart)
		{
			IDataProvider provider = dataSource as IDataProvider;
			if (provider == null)
				throw new NotSupportedException("The stand-in chart reads no data source of type " + dataSource.GetType().FullName + ".");
			return provider;
		}
	}
}
