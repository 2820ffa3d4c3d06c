/*
 * Describes one setting of an encoding: its Id, display Name, a type string mapped to a .NET type,
 * an int range, default text and an optional list of allowed Values. The constructor sets all
 * strings to empty and the range to 0..0.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Alnotor.BS
{
	public class Param
	{
		string id, name, type;
		int minValue, maxValue;
		string defVal;
		List<Value> values = new List<Value>();

		public Param()
		{
			Id = "";
			Name = "";
			Type = "";
			MinValue = 0;
			MaxValue = 0;
			Default = "";
		}

		public string Id
		{
			get { return id; }
			set { id = value; }
		}
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public Type NetType
		{
			get 
			{ 
				// Matches the type string case-insensitively against string, bool and int; any
				// other text gives null, and such params get no editor.
				if (Type.ToLower() == "string") return typeof(string);
				if (Type.ToLower() == "bool") return typeof(bool);
				if (Type.ToLower() == "int") return typeof(int);
				return null;
			}
		}


		public string Type
		{
			get { return type; }
			set { type = value; }
		}

		public int MinValue
		{
			get { return minValue; }
			set { minValue = value; }
		}
		public int MaxValue
		{
			get { return maxValue; }
			set { maxValue = value; }
		}
		public string Default
		{
			get { return defVal; }
			set { defVal = value; }
		}
		public bool DefaultBool
		{
			get
			{
				// An empty or unparsable Default yields true, so "false" gives false but "no"
				// gives true.
				if (String.IsNullOrEmpty(Default)) return true;
				try
				{
					return Boolean.Parse(Default);
				}
				catch
				{
					return true;
				}
			}
		}

		public object DefaultObj
		{
			get
			{
				return Alnotor.DataCollection.Convertion.Convert(Default, NetType);
			}
		}

		public List<Value> Values
		{
			get { return values; }
		}
	}
}
