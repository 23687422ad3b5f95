using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using ChartFX.WinForms.Internal;

namespace ChartFX.WinForms.DataProviders {
    /// <summary>
    ///   Provides the capability to bind the chart to an xml data source.
    /// </summary>
    /// <remarks>
    /// <para>The rows are the <i>ROW</i> elements below the document element. The fields are described by the
    /// <i>COLUMN</i> elements of a <i>COLUMNS</i> element, each with the attributes <i>NAME</i>, <i>TYPE</i> and
    /// optionally <i>DESCRIPTION</i>.</para>
    /// <para>The <i>TYPE</i> attribute accepts the following values:</para>
    /// <list type="bullet">
    ///		<item><i>String</i></item>
    ///		<item><i>Integer</i></item>
    ///		<item><i>Double</i></item>
    ///		<item><i>Short</i></item>
    ///		<item><i>Float</i></item>
    ///		<item><i>Boolean</i></item>
    ///		<item><i>Byte</i></item>
    ///		<item><i>Date</i></item>
    /// </list>	
    /// 
    /// <para>
    /// If the <see cref="Columns" /> collection contains columns, they are used instead of the <i>COLUMNS</i> element.
    /// </para>
    /// </remarks>
    public class XmlDataProvider : IDataProvider
    {        
        private XmlDocument doc;
        XmlNode rowNode;
        CultureInfo _culture;
        string _dateFormat;
        bool rowsAsElements;
        bool rowsAsElementsSetByUser;
        XPathNavigator metadata;
        IEnumerator _rowIterator;
        XmlColumnCollection columns;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public XmlDataProvider()
        {
            this.doc = new XmlDocument();
            // With no resolver, external resources such as DTDs and entities are not fetched while
            // loading.
            this.doc.XmlResolver = null;
            // en-US is the default culture; when DateFormat is not set, its short date pattern is
            // used.
            this._culture = new CultureInfo("en-US");
            this._dateFormat = null;
            this._rowIterator = null;
            this.rowsAsElementsSetByUser = false;
        }
        
        /// <summary>
        /// Gets or sets just the date format used for converting text dates to real
        /// dates.
        /// </summary>
        public string DateFormat
        {
            get { return this._dateFormat; }
            set { this._dateFormat = value; }
        }
        
        /// <summary>
        /// Gets or sets just the culture setting that is to be used for date conversion
        /// as opposed to a custom date format.
        /// </summary>
        public CultureInfo Culture
        {
            get { return this._culture; }
            set { this._culture = value; }
        }
        
        /// <summary>
        /// Determines whether <see cref="RowsAsElements"/> has been set.
        /// </summary>
        internal bool RowsAsElementsSetByUser {
            get { return this.rowsAsElementsSetByUser; }
        }

        /// <summary>
        /// Determines whether a child element of the source is defined to be a row.
        /// </summary>
        public bool RowsAsElements {
            get { return this.rowsAsElements; }
            // Records that the caller chose the value explicitly, as distinct from the default
            // false.
            set { this.rowsAsElements = value; this.rowsAsElementsSetByUser = true; }
        }

        internal XPathNavigator CurrentNode {
            get {
                object item;
                // A row iterator from Load(XmlNodeList) or Load(IEnumerable) takes precedence over
                // ROW elements in the document. Items that are neither navigators nor nodes give
                // null.
                if (this._rowIterator != null) {
                    item = this._rowIterator.Current;
                    if (item is XPathNavigator) {
                        return item as XPathNavigator;
                    }
                    if (item is XmlNode) {
                        return ((XmlNode) item).CreateNavigator();
                    }
                    return null;
                }

                if (this.rowNode == null)
                    return null;
                return this.rowNode.CreateNavigator();
            }
        }

        /// <overloads>Loads an array of data using the specified data source.</overloads>
        /// <summary>
        /// Reads an XML document into the <see cref="T:System.Xml.XmlDocument"></see> object from the specified string.
        /// </summary>
        /// <param name="xml">Must be a valid XML string.</param>
        public void LoadXml(string xml) {
            this.doc.LoadXml(xml);
        }

        /// <summary>
        /// Overloaded. Reads an XML document into the <see cref="T:System.Xml.XmlDocument"></see> object using the specified file as a source.
        /// </summary>
        /// <param name="fileName">The file that holds the XML document.</param>
        public void Load(string fileName)
        {
            doc.Load(fileName);
        }
        
        /// <summary>
        /// Overloaded. Reads an XML document into the <see cref="T:System.Xml.XmlDocument"></see> object using the specified stream object.
        /// </summary>
        /// <param name="stream">A valid <see cref="Stream"/>.</param>
        public void Load(Stream stream)
        {
            doc.Load(stream);
        }

        /// <summary>
        /// Overloaded. Reads an array of data in the specified list.
        /// </summary>
        /// <param name="nodeList">An <see cref="XmlNodeList"/>.</param>
        public void Load(XmlNodeList nodeList)
        {
            // Once set, MoveNext walks this list and ignores the document's ROW elements.
            this._rowIterator = nodeList.GetEnumerator();
        }

        /// <summary>
        /// Overloaded. Reads an array of data in the specified object.
        /// </summary>
        /// <param name="enumerable">An object that implements <see cref="IEnumerable"/> interface.</param>
        public void Load(IEnumerable enumerable)
        {
            List<XPathNavigator> nav = new List<XPathNavigator>();
            // Every item must implement IXPathNavigable, or this cast throws. Names are compared
            // case-insensitively. The last COLUMNS item wins as metadata, and items with other
            // names are ignored.
            foreach (IXPathNavigable store in enumerable) {
                XPathNavigator navigator = store.CreateNavigator();
                if (navigator.Name.Equals("COLUMNS", StringComparison.OrdinalIgnoreCase)) {
                    metadata = navigator;
                } else if (navigator.Name.Equals("ROW", StringComparison.OrdinalIgnoreCase)) {
                    nav.Add(navigator);
                }
            }
            
            // Without any ROW items the existing row source stays in place.
            if (nav.Count > 0) {
                this._rowIterator = nav.GetEnumerator();
            }
        }
        
        /// <summary>
        /// Returns the collection of columns defined for the Chart.
        /// </summary>
        public XmlColumnCollection Columns {
            get {
                if (columns == null)
                    return columns = new XmlColumnCollection();
                return columns;
            }
        }

        /// <summary>
        /// Current is the provider itself, not a row; the row is exposed through CurrentNode.
        /// </summary>
        object IDataProvider.Current {
            get { return this; }
        }

        PropertyDescriptorCollection IDataProvider.GetItemProperties() {
            int i;
            PropertyDescriptor[] descriptors;
            XPathNodeIterator columns;
            XmlElement columnsNode;
            string name, type, description;
            
            i = 0;
            columns = null;
            descriptors = null;

            // Filled only while null, so a format derived here does not follow later changes to
            // Culture.
            if (this._dateFormat == null) {
                this._dateFormat = this._culture.DateTimeFormat.ShortDatePattern;
            }

            // Columns added to the Columns collection override any COLUMNS metadata.
            if (this.columns != null && this.columns.Count > 0) {
                descriptors = new PropertyDescriptor[this.columns.Count];
                foreach (XmlColumn column in this.columns) {
                    descriptors[i++] = new XmlColumnDescriptor(column.Name, column.Type, column.Description);
                }
            } else {
                // Metadata from Load(IEnumerable) takes precedence over the document. In the
                // document, only the first COLUMNS child of the document element is used.
                if (this.metadata != null) {
                    columns = this.metadata.SelectChildren("COLUMN", this.metadata.NamespaceURI);
                } else if (doc.DocumentElement != null && (columnsNode = doc.DocumentElement["COLUMNS"]) != null) {
                    XPathNavigator nav = columnsNode.CreateNavigator();
                    columns = nav.SelectChildren("COLUMN", nav.NamespaceURI);
                }

                if (columns != null) {
                    descriptors = new PropertyDescriptor[columns.Count];
                    foreach (XPathNavigator nav in columns) {
                        name = nav.GetAttribute("NAME", nav.NamespaceURI);
                        type = nav.GetAttribute("TYPE", nav.NamespaceURI);
                        description = nav.GetAttribute("DESCRIPTION", nav.NamespaceURI);

                        // A COLUMN must have both NAME and TYPE, or the whole call throws.
                        if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(type)) {
                            descriptors[i++] = new XmlColumnDescriptor(name, ConvertStringToType(type), description);
                        } else {
                            throw new Exception(ResourceStrings.GetString("InvalidColumnAttrs"));
                        }
                    }
                }
            }

            // Having no columns from any source is an error, not an empty schema.
            if (descriptors == null || descriptors.Length == 0) {
                throw new Exception(ResourceStrings.GetString("InvalidXmlFile"));
            }
            
            return new PropertyDescriptorCollection(descriptors);
        }

        int IDataProvider.Position {
            // Position always reads -1. Only setting -1 has an effect: it rewinds to before the
            // first row. Other values are ignored.
            get { return -1; }
            set {
                if (value != -1)
                    return;
                rowNode = null;
                if (this._rowIterator != null)
                    this._rowIterator.Reset();
            }
        }

        int IDataProvider.Count {
            // -1 is reported here, and rows are discovered only through MoveNext.
            get { return -1; }
        }

        bool IDataProvider.MoveNext() {
            try {
                if (this._rowIterator != null) {
                    return this._rowIterator.MoveNext();
                }

                // The first call takes the first ROW child of the document element. Later calls
                // step to the next sibling node, whatever its name.
                if (rowNode == null)
                    rowNode = doc.DocumentElement["ROW"];
                else
                    rowNode = rowNode.NextSibling;

                if (rowNode != null)
                    return true;
                return false;
            } catch {
                return false;
            }
        }

        DataProviderFlags IDataProvider.Flags {
            get { return DataProviderFlags.SupportsPositioning; }
        }

        event DataChangedEventHandler IDataProvider.DataChanged {
            add { }
            remove { }
        }

        private Type ConvertStringToType(String fieldType) {
            // Type names are matched after lowercasing with the provider's culture, so "Integer"
            // gives Int32, "Short" Int16, "Float" Single and "Date" DateTime. Any other name
            // throws.
            switch (fieldType.ToLower(this._culture)) {
                case "string":
                    return typeof(String);
                case "integer":
                    return typeof(Int32);
                case "double":
                    return typeof(Double);
                case "short":
                    return typeof(Int16);
                case "float":
                    return typeof(float);
                case "boolean":
                    return typeof(Boolean);
                case "byte":
                    return typeof(Byte);
                case "date":
                    return typeof(DateTime);
            }

            throw new Exception(ResourceStrings.GetString("InvalidColumnType"));
        }
    }
}
