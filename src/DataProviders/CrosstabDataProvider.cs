/*
 * Pivots the rows of a wrapped data provider into a crosstab. In each source row, the
 * column-heading field picks a series, the row-heading field or fields pick a point, and the value
 * field gives the number. TransformFieldMap must run first: it stores the caller's field map,
 * checks the headings, captures field types, and returns a fixed map (Series, Point, Value, Label
 * or XValue, optional FromValue) that matches GetItemProperties. Each read of Current then reads
 * the wrapped row, updates the series and point key tables and counters, converts the values to
 * doubles and returns the provider itself. Setting Position to -1 rewinds a pass, PostColumnItems
 * then yields one descriptor per distinct column heading, and DataChanged events from the wrapped
 * provider are re-raised to this provider's subscribers.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using ChartFX.WinForms;
using ChartFX.WinForms.Internal;

namespace ChartFX.WinForms.DataProviders
{
    /// <summary>
    /// The converter lets designer serialization rebuild the provider through its parameterless
    /// constructor and expose its properties for editing.
    /// </summary>
    [TypeConverter(typeof(CrossTabConverter))]
    public class CrosstabDataProvider : ChartFX.WinForms.Internal.IDataProviderEx
    {
        public class CrossTabConverter : TypeConverter
        {
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof(InstanceDescriptor))
                {
                    return true;
                }
                return base.CanConvertTo(context, destinationType);
            }

            /// <summary>
            /// The InstanceDescriptor names the parameterless constructor with no arguments and
            /// isComplete false, so a serializer emits the constructor call and then writes the
            /// properties separately.
            /// </summary>
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(InstanceDescriptor))
                {
                    ConstructorInfo constructorInfo = typeof(CrosstabDataProvider).GetConstructor(Type.EmptyTypes);
                    return new InstanceDescriptor(constructorInfo, new object[0], false);
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }

            /// <summary>
            /// Hands property discovery to TypeDescriptor, so a property grid lists the provider's
            /// own public properties.
            /// </summary>
            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
            {
                return TypeDescriptor.GetProperties(value, attributes);
            }

            public override bool GetPropertiesSupported(ITypeDescriptorContext context)
            {
                return true;
            }
        }

        /// <summary>
        /// Defaults to en-US, so a string value such as "1.5" parses the same way on any machine,
        /// and row-heading parts format the same way too.
        /// </summary>
        private CultureInfo _culture = new CultureInfo("en-US");

        /// <summary>
        /// When null, ConvertRawData calls DateTime.ToString with a null format, which gives the
        /// culture's general date and time pattern.
        /// </summary>
        private string _dateFormat = null;

        private object _dataSource;

        /// <summary>
        /// Detected lazily from _dataSource and kept until the DataSource setter clears it; null
        /// means no rows can be read.
        /// </summary>
        private IDataProvider _dataProvider = null;

        /// <summary>
        /// Placed only between the parts of a composite row key; a null or empty separator joins
        /// the parts directly.
        /// </summary>
        private string _separator = null;

        /// <summary>
        /// Holds the converted value of the last row read; it is left unchanged when that row's
        /// value is missing.
        /// </summary>
        internal double valueNumber = 0.0;

        internal double fromValue = 0.0;

        /// <summary>
        /// Holds the point key of the last row, which is either the raw row heading or the joined
        /// composite string.
        /// </summary>
        internal object lastKey = null;

        private string _xValueData = null;

        /// <summary>
        /// Both counters stay -1 until the first Current read, then hold the point and series index
        /// of the current row.
        /// </summary>
        internal int pointCounter = -1;

        internal int seriesCounter = -1;

        /// <summary>
        /// Maps each column key to a series index in first-seen order; Position does not clear it,
        /// only PostColumnItems does.
        /// </summary>
        private Hashtable _seriesKeys = new Hashtable();

        /// <summary>
        /// Maps each row key to a point index shared by all series, so equal row keys line up
        /// across series.
        /// </summary>
        private Hashtable _pointKeys = new Hashtable();

        /// <summary>
        /// Used only with CompressedXValues; it holds the last point index given to each series.
        /// </summary>
        private Hashtable _seriesPointCounts = new Hashtable();

        private TypeCode _valueType;

        private TypeCode _fromType;

        /// <summary>
        /// Set by CheckDataTypes when the source has more than one row-heading field; row keys then
        /// become joined strings.
        /// </summary>
        private bool _multipleRowHeadings = false;

        /// <summary>
        /// The type of the first row-heading field, used to choose between labels and X values and
        /// as the type of the fourth column.
        /// </summary>
        private Type _xValueType;

        private FieldMapCollection _fieldMap = null;

        /// <summary>
        /// Used as the series name for rows whose column heading is null.
        /// </summary>
        private string _nullColumnHeading;

        /// <summary>
        /// Set by Current for the row just read, so a consumer can tell a missing value apart from
        /// the stale valueNumber.
        /// </summary>
        internal bool hasMissingValue = false;

        internal bool hasMissingFromValue = false;

        /// <summary>
        /// Set by CheckHeadings when the field map has a FromValue entry; it decides whether a
        /// fifth column is exposed.
        /// </summary>
        private bool _hasFromValue = false;

        /// <summary>
        /// Cached so the same delegate instance can be removed later by UnhookDataChanged.
        /// </summary>
        private DataChangedEventHandler _dataChangedHandler;

        private RowHeadingSettings _rowHeadingSettings;

        private bool _forceRandomData;

        private DataChangedEventHandler _dataChanged;

        public CrosstabDataProvider()
        {
            _rowHeadingSettings = RowHeadingSettings.Auto;
            _nullColumnHeading = ResourceStrings.GetString("Other");
            _dataChangedHandler = new DataChangedEventHandler(OnDataChanged);
        }

        public CrosstabDataProvider(object dataSource)
            : this()
        {
            DataSource = dataSource;
        }

        [DefaultValue(null)]
        public string DateFormat
        {
            get
            {
                return _dateFormat;
            }
            set
            {
                _dateFormat = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public CultureInfo Culture
        {
            get
            {
                return _culture;
            }
            set
            {
                _culture = value;
            }
        }

        [DefaultValue(RowHeadingSettings.Auto)]
        public RowHeadingSettings RowHeadingSettings
        {
            get
            {
                return _rowHeadingSettings;
            }
            set
            {
                _rowHeadingSettings = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string NullColumnHeading
        {
            get
            {
                return _nullColumnHeading;
            }
            set
            {
                _nullColumnHeading = value;
            }
        }

        /// <summary>
        /// The getter also triggers provider detection if none has happened yet. The setter unhooks
        /// and drops the old provider before detecting a new one, so a changed source is always
        /// re-detected.
        /// </summary>
        public object DataSource
        {
            get
            {
                RefreshDataProvider(_dataSource);
                return _dataSource;
            }
            set
            {
                UnhookDataChanged();
                _dataProvider = null;
                _dataSource = value;
                RefreshDataProvider(_dataSource);
            }
        }

        /// <summary>
        /// Checks the same flag as HookDataChanged, so it only removes a handler that could have
        /// been added.
        /// </summary>
        internal void UnhookDataChanged()
        {
            if (_dataProvider != null && (_dataProvider.Flags & DataProviderFlags.DataChangedEvent) != 0)
            {
                _dataProvider.DataChanged -= _dataChangedHandler;
            }
        }

        internal void HookDataChanged()
        {
            if (_dataProvider != null && (_dataProvider.Flags & DataProviderFlags.DataChangedEvent) != 0)
            {
                _dataProvider.DataChanged += _dataChangedHandler;
            }
        }

        [DefaultValue(null)]
        public string Separator
        {
            get
            {
                return _separator;
            }
            set
            {
                _separator = value;
            }
        }

        private void RefreshDataProvider(object sender)
        {
            RefreshDataProvider(sender, null);
        }

        /// <summary>
        /// Returns early once a provider exists, so detection runs once per source and then only
        /// again after DataSource is set.
        /// </summary>
        private void RefreshDataProvider(object dataSource, Chart chart)
        {
            if (dataSource == null || _dataProvider != null)
            {
                return;
            }
            UnhookDataChanged();
            _dataProvider = DataSourceSettings.DetectDataProvider(dataSource, chart);
            HookDataChanged();
        }

        /// <summary>
        /// Builds the crosstab view of the wrapped provider's current row: it collects the mapped
        /// fields, assigns point and series indices, converts the values, and returns this provider
        /// rather than the source row.
        /// </summary>
        object IDataProvider.Current
        {
            get
            {
                if (_dataProvider == null)
                {
                    return null;
                }
                // Collects the formatted parts of a composite row key when there are several
                // row-heading fields.
                StringBuilder stringBuilder = new StringBuilder(256);
                stringBuilder.Length = 0;
                object rowKey = null;
                object fromRaw = null;
                object valueRaw = null;
                object columnKey = null;
                // The flags are cleared first so they describe only this row.
                hasMissingValue = false;
                hasMissingFromValue = false;
                object current = _dataProvider.Current;
                PropertyDescriptorCollection itemProperties = _dataProvider.GetItemProperties();
                foreach (FieldMap fieldMap in _fieldMap)
                {
                    // A mapped field the source lacks is skipped without error.
                    PropertyDescriptor propertyDescriptor = itemProperties.Find(fieldMap.Name, true);
                    if (propertyDescriptor == null)
                    {
                        continue;
                    }
                    TypeCode typeCode = Type.GetTypeCode(propertyDescriptor.PropertyType);
                    object rawData = propertyDescriptor.GetValue(current);
                    switch (fieldMap.Usage)
                    {
                        case FieldUsage.Value:
                            valueRaw = rawData;
                            break;
                        case FieldUsage.FromValue:
                            fromRaw = rawData;
                            break;
                        case FieldUsage.ColumnHeading:
                            // A null column heading becomes DBNull so it can be a Hashtable key,
                            // since Hashtable rejects null keys; PostColumnItems later shows it as
                            // NullColumnHeading.
                            columnKey = (rawData != null) ? rawData : System.DBNull.Value;
                            break;
                        case FieldUsage.RowHeading:
                            // For a composite key, null parts are skipped and the separator goes
                            // only between parts already written. For example, "East" and 7 with
                            // separator "-" give "East-7".
                            if (!_multipleRowHeadings)
                            {
                                rowKey = rawData;
                            }
                            else if (rawData != null)
                            {
                                if (stringBuilder.Length != 0 && _separator != null && _separator != "")
                                {
                                    stringBuilder.Append(_separator);
                                }
                                stringBuilder.Append(ConvertRawData(rawData, typeCode));
                            }
                            break;
                    }
                }
                // Validation happens only when no composite text was built. A null row key,
                // including one where every composite part was null, throws RowHeadingRequired,
                // and a DBNull key throws NoNullValues.
                if (stringBuilder.Length == 0)
                {
                    if (rowKey == null)
                    {
                        throw new Exception(ResourceStrings.GetString("RowHeadingRequired"));
                    }
                    if (rowKey == System.DBNull.Value)
                    {
                        throw new Exception(ResourceStrings.GetString("NoNullValues"));
                    }
                }
                if (_multipleRowHeadings)
                {
                    AddPointKey(stringBuilder.ToString());
                }
                else if (_rowHeadingSettings == RowHeadingSettings.CompressedXValues)
                {
                    // Numbers each series's rows 0, 1, 2 in arrival order, whatever the row key.
                    // For example, rows (A,x1), (B,x2), (A,x3) get points 0, 0, 1.
                    AddSeriesPointKey(rowKey, columnKey);
                }
                else
                {
                    // Rows with an equal key share a point index across series. For example, rows
                    // (A,x1), (B,x1), (A,x2) get points 0, 0, 1.
                    AddPointKey(rowKey);
                }
                AddSeriesKey(columnKey);
                // A null or DBNull value leaves valueNumber holding the previous row's number and
                // raises hasMissingValue instead.
                if (valueRaw != null && valueRaw != System.DBNull.Value)
                {
                    valueNumber = ConvertDataToDouble(_valueType, valueRaw);
                }
                else
                {
                    hasMissingValue = true;
                }
                // Without a FromValue field, fromRaw is null and _fromType keeps its default
                // TypeCode.Empty, so the conversion falls to the default case and gives 0.0.
                if (!_hasFromValue || (fromRaw != null && fromRaw != System.DBNull.Value))
                {
                    fromValue = ConvertDataToDouble(_fromType, fromRaw);
                }
                else
                {
                    hasMissingFromValue = true;
                }
                return this;
            }
        }

        /// <summary>
        /// Always reports NotUsed, and assignments are ignored.
        /// </summary>
        FieldUsage IDataProviderEx.CurrentFieldUsage
        {
            get
            {
                return FieldUsage.NotUsed;
            }
            set
            {
            }
        }

        IDataProvider IDataProviderEx.DataProvider
        {
            get
            {
                return _dataProvider;
            }
        }

        bool IDataProviderEx.ForceRandomData
        {
            get
            {
                return _forceRandomData;
            }
            set
            {
                _forceRandomData = value;
            }
        }

        /// <summary>
        /// Same as the DataSource getter, but passes the chart to provider detection.
        /// </summary>
        object IDataProviderEx.GetDataSource(Chart chart)
        {
            RefreshDataProvider(_dataSource, chart);
            return _dataSource;
        }

        void IDataProviderEx.SetDataSource(object dataSource)
        {
            DataSource = dataSource;
        }

        /// <summary>
        /// Column names match those TransformFieldMap returns. The fourth column is XValue or Label
        /// by UseXValues, typed string for composite keys and otherwise as the first row heading.
        /// </summary>
        PropertyDescriptorCollection IDataProvider.GetItemProperties()
        {
            int size = _hasFromValue ? 5 : 4;
            PropertyDescriptor[] array = new PropertyDescriptor[size];
            array[0] = new CrosstabFieldDescriptor("Series", typeof(int));
            array[1] = new CrosstabFieldDescriptor("Point", typeof(int));
            array[2] = new CrosstabFieldDescriptor("Value", typeof(double));
            array[3] = new CrosstabFieldDescriptor(UseXValues ? "XValue" : "Label", _multipleRowHeadings ? typeof(string) : _xValueType);
            if (_hasFromValue)
            {
                array[4] = new CrosstabFieldDescriptor("FromValue", typeof(double));
            }
            return new PropertyDescriptorCollection(array);
        }

        /// <summary>
        /// Reading always gives -1. Only setting -1 has an effect: it rewinds the wrapped provider
        /// and clears the per-pass state, while series keys stay until PostColumnItems.
        /// </summary>
        int IDataProvider.Position
        {
            get
            {
                return -1;
            }
            set
            {
                if (value != -1 || _dataProvider == null)
                {
                    return;
                }
                _dataProvider.Position = -1;
                valueNumber = 0.0;
                fromValue = 0.0;
                lastKey = null;
                _xValueData = null;
                pointCounter = -1;
                seriesCounter = -1;
                _pointKeys = new Hashtable();
                _seriesPointCounts = new Hashtable();
                hasMissingValue = false;
                hasMissingFromValue = false;
            }
        }

        /// <summary>
        /// -1 reports that the number of rows is not known in advance.
        /// </summary>
        int IDataProvider.Count
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// Any exception from the wrapped provider is caught and ends the enumeration as if no rows
        /// remained.
        /// </summary>
        bool IDataProvider.MoveNext()
        {
            if (_dataProvider != null)
            {
                try
                {
                    return _dataProvider.MoveNext();
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// A fixed value; DataChangedEvent is advertised even when the wrapped provider does not
        /// raise such events.
        /// </summary>
        DataProviderFlags IDataProvider.Flags
        {
            get
            {
                return DataProviderFlags.SetDataSource | DataProviderFlags.CurrentIndex | DataProviderFlags.DataChangedEvent;
            }
        }

        /// <summary>
        /// Shares the backing delegate with the interface event, and its accessors are synchronized
        /// on the instance.
        /// </summary>
        private event DataChangedEventHandler DataChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _dataChanged = (DataChangedEventHandler)Delegate.Combine(_dataChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _dataChanged = (DataChangedEventHandler)Delegate.Remove(_dataChanged, value);
            }
        }

        /// <summary>
        /// Re-raises the wrapped provider's event with this provider as the sender.
        /// </summary>
        protected void OnDataChanged(object sender, DataChangedEventArgs e)
        {
            if (_dataChanged != null)
            {
                _dataChanged(this, e);
            }
        }

        event DataChangedEventHandler IDataProvider.DataChanged
        {
            add
            {
                _dataChanged = (DataChangedEventHandler)Delegate.Combine(_dataChanged, value);
            }
            remove
            {
                _dataChanged = (DataChangedEventHandler)Delegate.Remove(_dataChanged, value);
            }
        }

        /// <summary>
        /// Composite keys always give labels, and XValues or CompressedXValues force X values.
        /// Otherwise only a DateTime heading gives X values, unless DatesAsLabels is set; a string
        /// heading under Auto gives labels.
        /// </summary>
        private bool UseXValues
        {
            get
            {
                if (_multipleRowHeadings)
                {
                    return false;
                }
                if (_rowHeadingSettings == RowHeadingSettings.XValues || _rowHeadingSettings == RowHeadingSettings.CompressedXValues)
                {
                    return true;
                }
                if (_xValueType != typeof(DateTime))
                {
                    return false;
                }
                return _rowHeadingSettings != RowHeadingSettings.DatesAsLabels;
            }
        }

        /// <summary>
        /// Stores the field map before checking anything, so Current uses it even when this returns
        /// null. It returns null for an empty map, no provider or no source. CheckDataTypes may
        /// throw when a heading is missing.
        /// </summary>
        FieldMapCollection IDataProviderEx.TransformFieldMap(FieldMapCollection fieldMap)
        {
            _fieldMap = fieldMap;
            if (FieldMapCollection.IsNullOrEmpty(_fieldMap))
            {
                return null;
            }
            if (_dataProvider == null)
            {
                return null;
            }
            if (_dataSource == null)
            {
                return null;
            }
            CheckDataTypes();
            FieldMapCollection transformedFieldMap = new FieldMapCollection();
            transformedFieldMap.Add(new FieldMap("Series", FieldUsage.ColumnHeading));
            transformedFieldMap.Add(new FieldMap("Point", FieldUsage.RowHeading));
            transformedFieldMap.Add(new FieldMap("Value", FieldUsage.Value));
            if (!UseXValues)
            {
                transformedFieldMap.Add(new FieldMap("Label", FieldUsage.Label));
            }
            else
            {
                transformedFieldMap.Add(new FieldMap("XValue", FieldUsage.XValue));
            }
            if (_hasFromValue)
            {
                transformedFieldMap.Add(new FieldMap("FromValue", FieldUsage.FromValue));
            }
            return transformedFieldMap;
        }

        PropertyDescriptorCollection IDataProviderEx.PostColumnItems()
        {
            // Each descriptor goes to its series index, so the order matches first appearance. For
            // example, "North" at 0 and DBNull at 1 give columns "North" and "Other".
            PropertyDescriptor[] array = new PropertyDescriptor[_seriesKeys.Count];
            foreach (object key in _seriesKeys.Keys)
            {
                int index = (int)_seriesKeys[key];
                array[index] = new CrosstabFieldDescriptor((key != System.DBNull.Value) ? key.ToString() : _nullColumnHeading, typeof(string));
            }
            // Clears the series keys so the next pass numbers series again from zero.
            _seriesKeys = new Hashtable();
            return new PropertyDescriptorCollection(array);
        }

        bool IDataProviderEx.DynamicSeriesIndex
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Series and point sizes are not preassigned, so setting either one is rejected.
        /// </summary>
        int IDataProviderEx.Series
        {
            get
            {
                return seriesCounter;
            }
            set
            {
                throw new NotSupportedException("Needs DataProviderFlags.RequiredDataSize in IDataProvider.Flags");
            }
        }

        int IDataProviderEx.Points
        {
            get
            {
                return pointCounter;
            }
            set
            {
                throw new NotSupportedException("Needs DataProviderFlags.RequiredDataSize in IDataProvider.Flags");
            }
        }

        /// <summary>
        /// Reuses the index of a known key; a new key gets the next index, which equals the table's
        /// count before it is added.
        /// </summary>
        private void AddPointKey(object v)
        {
            if (_pointKeys.ContainsKey(v))
            {
                pointCounter = (int)_pointKeys[v];
            }
            else
            {
                pointCounter = _pointKeys.Count;
                _pointKeys.Add(v, pointCounter);
            }
            _xValueData = v.ToString();
            lastKey = v;
        }

        /// <summary>
        /// The first row of a series gets point 0, and each later row of that series gets one more.
        /// </summary>
        private void AddSeriesPointKey(object v, object seriesRawData)
        {
            if (_seriesPointCounts.ContainsKey(seriesRawData))
            {
                int points = (int)_seriesPointCounts[seriesRawData];
                pointCounter = points = points + 1;
                _seriesPointCounts[seriesRawData] = points;
            }
            else
            {
                _seriesPointCounts.Add(seriesRawData, 0);
                pointCounter = 0;
            }
            _xValueData = v.ToString();
            lastKey = v;
        }

        /// <summary>
        /// The first time a column key is seen, it gets the next series index.
        /// </summary>
        private void AddSeriesKey(object v)
        {
            if (_seriesKeys.ContainsKey(v))
            {
                seriesCounter = (int)_seriesKeys[v];
            }
            else
            {
                seriesCounter = _seriesKeys.Count;
                _seriesKeys.Add(v, seriesCounter);
            }
        }

        /// <summary>
        /// Requires at least one row-heading, one column-heading and one value entry in the field
        /// map, and records whether a FromValue entry exists.
        /// </summary>
        private void CheckHeadings()
        {
            bool rowHeadingFound = false;
            bool columnHeadingFound = false;
            bool valueFound = false;
            foreach (FieldMap fieldMap in _fieldMap)
            {
                if (fieldMap.Usage == FieldUsage.RowHeading)
                {
                    rowHeadingFound = true;
                }
                else if (fieldMap.Usage == FieldUsage.ColumnHeading)
                {
                    columnHeadingFound = true;
                }
                else if (fieldMap.Usage == FieldUsage.Value)
                {
                    valueFound = true;
                }
                else if (fieldMap.Usage == FieldUsage.FromValue)
                {
                    _hasFromValue = true;
                }
            }
            if (!rowHeadingFound)
            {
                throw new Exception(ResourceStrings.GetString("RowHeadingNotFound"));
            }
            if (!columnHeadingFound)
            {
                throw new Exception(ResourceStrings.GetString("ColumnHeadingNotFound"));
            }
            if (!valueFound)
            {
                throw new Exception(ResourceStrings.GetString("ValueHeadingNotFound"));
            }
        }

        /// <summary>
        /// Runs CheckHeadings, then records the type codes of the value fields and the type of the
        /// first row heading found in the source. A second row heading switches on composite keys.
        /// Fields the source lacks are skipped.
        /// </summary>
        private void CheckDataTypes()
        {
            CheckHeadings();
            bool rowHeadingFound = false;
            PropertyDescriptorCollection itemProperties = _dataProvider.GetItemProperties();
            foreach (FieldMap fieldMap in _fieldMap)
            {
                PropertyDescriptor propertyDescriptor = itemProperties.Find(fieldMap.Name, true);
                if (propertyDescriptor == null)
                {
                    continue;
                }
                TypeCode typeCode = Type.GetTypeCode(propertyDescriptor.PropertyType);
                switch (fieldMap.Usage)
                {
                    case FieldUsage.Value:
                        _valueType = typeCode;
                        break;
                    case FieldUsage.FromValue:
                        _fromType = typeCode;
                        break;
                    case FieldUsage.RowHeading:
                        if (!rowHeadingFound)
                        {
                            _xValueType = propertyDescriptor.PropertyType;
                            rowHeadingFound = true;
                        }
                        else
                        {
                            _multipleRowHeadings = true;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Unboxes by the field's type code. Booleans become 1 or 0, DateTime becomes an OLE
        /// Automation date, strings are parsed with _culture and throw on bad text, and any other
        /// type gives 0.0.
        /// </summary>
        private double ConvertDataToDouble(TypeCode tc, object data)
        {
            switch (tc)
            {
                case TypeCode.Boolean:
                    if ((bool)data)
                    {
                        return 1.0;
                    }
                    return 0.0;
                case TypeCode.SByte:
                    return (sbyte)data;
                case TypeCode.Byte:
                    return (byte)data;
                case TypeCode.Char:
                    return (char)data;
                case TypeCode.Int16:
                    return (short)data;
                case TypeCode.UInt16:
                    return (ushort)data;
                case TypeCode.Int32:
                    return (int)data;
                case TypeCode.UInt32:
                    return (uint)data;
                case TypeCode.Int64:
                    return (long)data;
                case TypeCode.UInt64:
                    return (ulong)data;
                case TypeCode.Single:
                    return (float)data;
                case TypeCode.Double:
                    return (double)data;
                case TypeCode.Decimal:
                    return decimal.ToDouble((decimal)data);
                case TypeCode.DateTime:
                    return ((DateTime)data).ToOADate();
                case TypeCode.String:
                    return double.Parse((string)data, _culture);
                default:
                    return 0.0;
            }
        }

        /// <summary>
        /// Formats the listed types with _culture, and DateTime with _dateFormat too. Any other
        /// type uses plain ToString, which follows the current thread culture.
        /// </summary>
        private string ConvertRawData(object raw, TypeCode tc)
        {
            switch (tc)
            {
                case TypeCode.Boolean:
                    return ((bool)raw).ToString(_culture);
                case TypeCode.Byte:
                    return ((byte)raw).ToString(_culture);
                case TypeCode.Int16:
                    return ((short)raw).ToString(_culture);
                case TypeCode.Int32:
                    return ((int)raw).ToString(_culture);
                case TypeCode.Single:
                    return ((float)raw).ToString(_culture);
                case TypeCode.Double:
                    return ((double)raw).ToString(_culture);
                case TypeCode.DateTime:
                    return ((DateTime)raw).ToString(_dateFormat, _culture);
                default:
                    return raw.ToString();
            }
        }
    }
}
