/*
 * Describes named, typed columns of XML data and reads one column's value from the provider's
 * current node. XmlColumn holds a column's name, type and optional description, and
 * XmlColumnCollection keeps them in insertion order. XmlColumnDescriptor finds the column's text
 * in either a matching child element or an attribute of the same name. It then converts that text
 * by the column's type code, using the provider's culture and date format.
 */
using System;
using System.Collections;
using System.Xml.XPath;

namespace ChartFX.WinForms.DataProviders
{
	public class XmlColumn
	{
		private string name;
		private string description;
		private Type type;

		public string Name
		{
			get { return name; }
			set { name=value; }
		}

		public string Description
		{
			get { return description; }
			set { description=value; }
		}

		public Type Type
		{
			get { return type; }
			set { type=value; }
		}

		public XmlColumn(string name,Type type)
		{
			this.name=name;
			this.type=type;
		}

		public XmlColumn(string name,Type type,string description)
		{
			this.name=name;
			this.type=type;
			this.description=description;
		}
	}

	/// <summary>
	/// Exposes only add, insert and index access, with no removal; the indexer casts each stored
	/// item back to XmlColumn.
	/// </summary>
	public sealed class XmlColumnCollection:ICollection
	{
		private ArrayList items;

		internal XmlColumnCollection()
		{
			this.items=new ArrayList();
		}

		public XmlColumn this[int n]
		{
			get { return (XmlColumn)items[n]; }
		}

		public void Insert(int index,XmlColumn xmlColumn)
		{
			items.Insert(index,xmlColumn);
		}

		public void Add(XmlColumn xmlColumn)
		{
			items.Add(xmlColumn);
		}

		public bool IsSynchronized
		{
			get { return items.IsSynchronized; }
		}

		public int Count
		{
			get { return items.Count; }
		}

		public void CopyTo(Array array,int index)
		{
			items.CopyTo(array,index);
		}

		public object SyncRoot
		{
			get { return items.SyncRoot; }
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}

    public enum RowHeadingSettings : int
	{
		Auto,
		DatesAsLabels,
		XValues,
		CompressedXValues
	}

	internal class XmlColumnDescriptor:ChartFX.WinForms.Internal.TypedDescriptor
	{
		private string columnName;
		private string displayName;
		private TypeCode typeCode;

		public XmlColumnDescriptor(string name,Type type,string description):base(name,type)
		{
			columnName=name;
			displayName=description;
			// Computed once, so each ReadValue call only switches on the cached code.
			typeCode=Type.GetTypeCode(type);
		}

		public override string DisplayName
		{
			get
			{
				// A null or empty description falls back to the column name.
				if(!string.IsNullOrEmpty(displayName))
					return displayName;
				return columnName;
			}
		}

		public override object ReadValue(object o)
		{
            // The argument must be the provider itself; any other object makes this cast throw.
            XmlDataProvider xml = (XmlDataProvider)o;
            string v=null;
            XPathNavigator c=xml.CurrentNode;
            // Row layout is inferred from whether the current node has children, unless the user
            // set RowsAsElements; for example, <row a="1"/> has no children, so it is read by
            // attribute.
            bool rowsAsElements=c.HasChildren;
            if(xml.RowsAsElementsSetByUser)
                rowsAsElements=xml.RowsAsElements;
            if(rowsAsElements)
            {
                XPathNodeIterator nl=c.SelectChildren(XPathNodeType.Element);
                IEnumerator enm = nl.GetEnumerator();
                try
                {
                    while(enm.MoveNext())
                    {
                        XPathNavigator n=(XPathNavigator)enm.Current;
                        // The first child element with a matching name wins, and later duplicates
                        // are ignored.
                        if(n.Name==columnName)
                        {
                            v=n.Value;
                            break;
                        }
                    }
                }
                finally
                {
                    // Runs even when a match ends the loop early.
                    if(enm is IDisposable disposable)
                        disposable.Dispose();
                }

                // A missing element gives null, while an empty element continues as an empty
                // string.
                if(v==null)
                    return null;
            }
            else
            {
                // A missing attribute and an empty one both give null here.
                v=c.GetAttribute(columnName, c.NamespaceURI);
                if(string.IsNullOrEmpty(v))
                    return null;
            }

			// Empty text becomes null for every type except String, so an empty element in a
			// string column yields an empty string.
			if(v.Length==0 && typeCode!=TypeCode.String)
				return null;

			switch(typeCode)
			{
			case TypeCode.Boolean:
				// Ignores the culture and accepts only true or false text, in any letter case.
				return bool.Parse(v);

			case TypeCode.Byte:
				return byte.Parse(v,xml.Culture);

			// These types get no conversion; they fall through to the end and return the raw text.
			case TypeCode.SByte:
			case TypeCode.Char:
			case TypeCode.DBNull:
			case TypeCode.Empty:
			case TypeCode.Object:
			case TypeCode.UInt64:
			case TypeCode.UInt32:
			case TypeCode.UInt16:
			case TypeCode.Decimal:
				break;

			case TypeCode.DateTime:
				// The text must match DateFormat exactly; this parse and the numeric ones below
				// throw on bad text.
				return DateTime.ParseExact(v,xml.DateFormat,xml.Culture);

			case TypeCode.Double:
				return double.Parse(v,xml.Culture);

			case TypeCode.Single:
				return float.Parse(v,xml.Culture);

			case TypeCode.Int16:
				return short.Parse(v,xml.Culture);

			case TypeCode.Int32:
				return int.Parse(v,xml.Culture);

			case TypeCode.Int64:
				return long.Parse(v,xml.Culture);

			case TypeCode.String:
				return v;
			}

			return v;
		}
	}
}
