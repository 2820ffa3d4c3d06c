/*
 * Holds a list of Encoding entries and finds one by Id with a linear search, returning the first
 * match or null.
 */
using System.Collections.Generic;
using System.Text;

namespace Alnotor.BS
{
	public class BarcodeScheme
	{
		List<Encoding> encodings = new List<Encoding>();
		public BarcodeScheme()
		{
		}
		public List<Encoding> Encodings
		{
			get { return encodings; }
		}

		public Encoding GetEncoding(string id)
		{
			foreach(Encoding c in encodings)
				if (c.Id == id)
					return c;
			return null;
		}
	}

}
