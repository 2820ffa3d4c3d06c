/*
 * An allowed choice for a Param, pairing a stored Id with display Text that ToString returns for
 * lists.
 */
namespace Alnotor.BS
{
	public class Value
	{
		string id, text;

		public string Id
		{
			get { return id; }
			set { id = value; }
		}
		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
