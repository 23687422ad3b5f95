using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using ChartFX.WinForms.Internal;

namespace ChartFX.WinForms.DataProviders
{
	/// <summary>
	/// Provides the capability to bind a Chart to an <see cref="IList"/>.
	/// </summary>
	/// <remarks>
	/// <para>The elements of the <see cref="IList"/> are interpreted as follows:
	///  <list type="bullet">
	///		<item>If the first element is an <see cref="IList"/>, every element that is an <see cref="IList"/> becomes
	///		one field, named <i>Field1</i>, <i>Field2</i> and so on. The longest of these lists determines the number of rows.</item>
	///		<item>Otherwise, if the elements are of a primitive type or a string, the list becomes the single field <i>Field0</i>.</item>
	///		<item>Otherwise the public properties of the element type are used as fields.</item>
	///  </list></para>
	/// <para>The type of a field is taken from its first element that is neither null nor <see cref="DBNull"/>.</para>
	/// </remarks>
	public sealed class ListProvider : IDataProvider
	{
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ListProvider()
        {
        }

		/// <summary>
		/// Overloaded constructor.
		/// </summary>
		/// <param name="list">The list used for data-binding the Chart.</param>
		public ListProvider(IList list)
		{
            culture = null;
		    List = list;
		}
        
        private IList _list;
        private int position, count;
        private bool prepared;
        private CultureInfo culture;

        object IDataProvider.Current {
            get {
                // After a list of lists has been prepared, Current is the row index itself, which
                // ListItemDescriptor casts back to int; otherwise it is the element at that
                // position.
                if (prepared)
                    return this.position;
                return this._list[this.position];
            }
        }

        PropertyDescriptorCollection IDataProvider.GetItemProperties() {
            int i;
            int maxListSize;
            Type underlyingColumnType;
            PropertyDescriptor[] descriptors;
            
            if (this.IsListOfLists) {
                // Sized to the number of elements in the outer list.
                descriptors = new PropertyDescriptor[this._list.Count];
                i = 0;
                maxListSize = 0;
                
                // count the number of sublists and the length of the maximum sublist
                foreach (Object obj in this._list) {
                    if (obj is IList) {
                        // is this the longest count, if so keep it
                        IList subList = (IList) obj;
                        underlyingColumnType = this.GetUnderlyingListType(subList);
                        // i is incremented before the name is formatted, so the first sublist is
                        // Field1, the second Field2, matching the documented names.
                        descriptors[i++] =
                            new ListItemDescriptor(
                                string.Format(this.culture, "Field{0}", i), underlyingColumnType, subList);
                        // The longest sublist sets the row count. For sublists of 3 and 5 items
                        // there are 5 rows, and the shorter one yields null for rows 3 and 4.
                        maxListSize = Math.Max(maxListSize, subList.Count);
                    }
                }
                // From here on Current returns the row index instead of an element.
                this.prepared = true;
                count = maxListSize;
            } else {
                underlyingColumnType = this.GetUnderlyingListType(this._list);
                // Primitive types, strings and other types whose TypeCode is not Object become the
                // single field Field0. An empty or all-null list resolves to Object, which has no
                // public properties, so no fields result.
                if (Type.GetTypeCode(underlyingColumnType) != TypeCode.Object) {
                    descriptors = new PropertyDescriptor[1];
                    descriptors[0] = new ChartFX.WinForms.Internal.TypedDescriptor("Field0", underlyingColumnType);
                } else {
                    PropertyInfo[] properties = underlyingColumnType.GetProperties();
                    descriptors = new PropertyDescriptor[properties.Length];
                    for (i = 0; i < properties.Length; i++) {
                        descriptors[i] = new ProviderLookups(this, properties[i]);
                    }
                }
                count = this._list.Count;
            }
            return new PropertyDescriptorCollection(descriptors);
        }

        /// <summary>
        /// Returns the type of the first element that is neither null nor DBNull, or Object when
        /// there is none.
        /// </summary>
        private Type GetUnderlyingListType(IList list) {
            Type underlyingType = null;
            foreach (Object obj in list) {
                if (obj != null && obj != DBNull.Value) {
                    underlyingType = obj.GetType();
                    break;
                }
            }
            if (underlyingType == null)
                return typeof(Object);
            return underlyingType;
        }
        
		///<summary>
		/// Determines if the <see cref="IList" /> represents a list of lists.
		/// </summary>
		/// <returns>True if the <see cref="IList"/> is a list of lists; false otherwise.</returns>
		/// <remarks>
		/// <para>The list is considered a list of lists if it is not empty and its first element is an <see cref="IList"/>.</para>
		/// </remarks>
		private bool IsListOfLists {
			get {
                return this._list != null && this._list.Count > 0 && this._list[0] is IList;
			}
		}

		int IDataProvider.Position {
			get {
				return this.position;
			}
			set {
				this.position = value;
			}
		}

		int IDataProvider.Count {
			get {
				return this.Count;
          }
        }

        private int Count {
            get {
                int maxListSize;
                // The cached count is recomputed only while it is zero or negative, so an empty
                // list is measured again on every call.
                if (this.count <= 0) {
                    if (this.IsListOfLists) {
                        maxListSize = 0;
                        foreach (Object obj in this._list) {
                            if (obj is IList) {
                                // is this the longest count, if so keep it
                                maxListSize = Math.Max(maxListSize, ((IList) obj).Count);
                            }
                        }
                        this.count = maxListSize;
                    } else {
                        this.count = this._list.Count;
                    }
                }
                return this.count;
            }
        }

        bool IDataProvider.MoveNext()
        {
            // Position starts at -1 after List is set, so the first call moves to row 0. False is
            // returned exactly when position reaches Count.
            this.position++;
                
            if (this.position == this.Count)
                return false;
            return true;
        }

        DataProviderFlags IDataProvider.Flags {
            get {
                // A list of lists reports no positioning support.
                if (this.IsListOfLists)
                    return DataProviderFlags.None;
                return DataProviderFlags.SupportsPositioning;
            }
        }

		event DataChangedEventHandler IDataProvider.DataChanged {
			add {}
			remove {}
		}

        internal CultureInfo Culture
        {
            get { return culture; }
        }

		/// <summary>
		/// Returns or sets the data-bound list.
		/// </summary>
		public IList List
		{
            get { return this._list; }
            set { this._list = value;
                // -1 places the provider before the first row and prepared is cleared, so Current
                // indexes the new list directly.
                this.position = -1;
                this.prepared = false;
            }
        }
    }

    internal sealed class ListItemDescriptor : TypedDescriptor {

        IList list;

        public ListItemDescriptor(String name, Type type, IList list) : base(name, type) {
            this.list = list;
        }

        public override object GetValue(object component) {
            var index = (int) component;
            // Rows beyond the end of this sublist read as null, because the row count comes from
            // the longest sublist.
            if (index >= list.Count) {
                return null;
            }
            return list[index];
        }
    }

    internal sealed class ProviderLookups : TypedDescriptor {
        PropertyInfo property;
        ListProvider provider;

        public ProviderLookups(ListProvider provider, PropertyInfo property) : base(property.Name, property.PropertyType) {
            this.property = property;
            this.provider = provider;
        }

        public override object GetValue(object component) {
            // The provider's culture is passed to PropertyInfo.GetValue.
            return property.GetValue(component, BindingFlags.Default, null, null, provider.Culture);
        }
    }
}
