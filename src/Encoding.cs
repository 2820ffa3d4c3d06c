/*
 * Describes an encoding by Id and display Name with its list of Params; ToString shows the Name,
 * falling back to Id when Name is empty.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Alnotor.BS
{
	public class Encoding
	{
		string id, name;
		List<Param> parameters = new List<Param>();

		public Encoding()
		{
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
		public List<Param> Parameters
		{
			get { return parameters; }
		}
		public override string ToString()
		{
			if (String.IsNullOrEmpty(Name))
				return Id;
			else
				return Name;
		}
	}
}
