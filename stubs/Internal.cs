// Stand-in for the ChartFX chart (assembly ChartFX.WinForms), which hosts these providers and is not available:
// only the members that src/ calls, written from those callers.
using System;
using System.ComponentModel;

namespace ChartFX.WinForms.Internal
{
	/// <summary>
	/// What a data provider supports.
	/// </summary>
	[Flags]
	public enum DataProviderFlags
	{
		None = 0,
		SupportsPositioning = 1,
		SetDataSource = 2,
		CurrentIndex = 4,
		DataChangedEvent = 8
	}

	/// <summary>
	/// The data of a provider has changed.
	/// </summary>
	public class DataChangedEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Handles <see cref="IDataProvider.DataChanged"/>.
	/// </summary>
	public delegate void DataChangedEventHandler(object sender, DataChangedEventArgs e);

	/// <summary>
	/// A source of rows that the chart reads: <see cref="GetItemProperties"/>, <see cref="Position"/> = -1,
	/// then <see cref="MoveNext"/> and <see cref="Current"/>.
	/// </summary>
	public interface IDataProvider
	{
		/// <summary>The current row, handed to the fields' GetValue.</summary>
		object Current { get; }

		/// <summary>The fields of the rows.</summary>
		PropertyDescriptorCollection GetItemProperties();

		/// <summary>The position of the current row; -1 before the first.</summary>
		int Position { get; set; }

		/// <summary>The number of rows, or -1 when not known.</summary>
		int Count { get; }

		/// <summary>Moves to the next row; false past the last.</summary>
		bool MoveNext();

		/// <summary>What the provider supports.</summary>
		DataProviderFlags Flags { get; }

		/// <summary>Raised when the data changes.</summary>
		event DataChangedEventHandler DataChanged;
	}

	/// <summary>
	/// A provider that transforms the chart's field maps and names the series after the rows.
	/// </summary>
	public interface IDataProviderEx : IDataProvider
	{
		/// <summary>The usage of the current field.</summary>
		FieldUsage CurrentFieldUsage { get; set; }

		/// <summary>The provider of the data source.</summary>
		IDataProvider DataProvider { get; }

		/// <summary>Whether the chart shows random data.</summary>
		bool ForceRandomData { get; set; }

		/// <summary>Returns the data source.</summary>
		object GetDataSource(Chart chart);

		/// <summary>Sets the data source.</summary>
		void SetDataSource(object dataSource);

		/// <summary>Returns the field maps that the rows are read through.</summary>
		FieldMapCollection TransformFieldMap(FieldMapCollection fieldMap);

		/// <summary>Names the series, after the rows are read.</summary>
		PropertyDescriptorCollection PostColumnItems();

		/// <summary>Whether the series index changes from row to row.</summary>
		bool DynamicSeriesIndex { get; }

		/// <summary>The number of series.</summary>
		int Series { get; set; }

		/// <summary>The number of points.</summary>
		int Points { get; set; }
	}

	/// <summary>
	/// A read-only field of a given name and type; its value is <see cref="ReadValue"/> of the row.
	/// </summary>
	public class TypedDescriptor : PropertyDescriptor
	{
		private Type type;

		/// <summary>
		/// Creates a field.
		/// </summary>
		/// <param name="name">The name of the field.</param>
		/// <param name="type">The type of its values.</param>
		public TypedDescriptor(string name, Type type) : base(name, null)
		{
			this.type = type;
		}

		/// <summary>Reads the field's value from a row: the row itself.</summary>
		public virtual object ReadValue(object component)
		{
			return component;
		}

		/// <inheritdoc/>
		public override object GetValue(object component)
		{
			return this.ReadValue(component);
		}

		/// <inheritdoc/>
		public override Type PropertyType
		{
			get { return this.type; }
		}

		/// <inheritdoc/>
		public override Type ComponentType
		{
			get { return typeof(object); }
		}

		/// <inheritdoc/>
		public override bool IsReadOnly
		{
			get { return true; }
		}

		/// <inheritdoc/>
		public override bool CanResetValue(object component)
		{
			return false;
		}

		/// <inheritdoc/>
		public override void ResetValue(object component)
		{
		}

		/// <inheritdoc/>
		public override void SetValue(object component, object value)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc/>
		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}
}
