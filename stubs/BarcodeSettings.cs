// Stand-in for the maker's Alnotor.Warehouse.Compact library, which can't be had: only the members
// that src/ calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using Alnotor.DataCollection;

namespace Alnotor.Warehouse.Compact
{
	public class BarcodeSettings
	{
		List<BarcodeEncoding> encodings = new List<BarcodeEncoding>();

		public List<BarcodeEncoding> Encodings
		{
			get { return encodings; }
		}
	}

	public class BarcodeEncoding
	{
		string name;
		bool enabled;
		List<BarcodeField> fields = new List<BarcodeField>();

		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}
		/// <summary>
		/// Fields that have no property of their own.
		/// </summary>
		public List<BarcodeField> Fields
		{
			get { return fields; }
		}

		/// <summary>
		/// A property of that name in any letter case, else the named field; null when neither is.
		/// </summary>
		public object GetField(string name)
		{
			PropertyInfo prop = GetProperty(name);
			if (prop != null)
				return prop.GetValue(this, null);
			foreach (BarcodeField field in fields)
				if (field.Name == name)
					return field.Value;
			return null;
		}

		public void SetField(string name, object value)
		{
			PropertyInfo prop = GetProperty(name);
			if (prop != null)
			{
				prop.SetValue(this, Convertion.Convert(value, prop.PropertyType), null);
				return;
			}
			foreach (BarcodeField field in fields)
				if (field.Name == name)
				{
					field.Value = value;
					return;
				}
			BarcodeField added = new BarcodeField();
			added.Name = name;
			added.Value = value;
			fields.Add(added);
		}

		private PropertyInfo GetProperty(string name)
		{
			PropertyInfo prop = GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			if (prop == null || !prop.CanWrite)
				return null;
			return prop;
		}
	}

	public class BarcodeField
	{
		string name;
		object value;

		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		public object Value
		{
			get { return value; }
			set { this.value = value; }
		}
	}
}
