// Stand-in for the maker's Alnotor.DataCollection.Xml library, which can't be had: only the
// members that src/ calls. The framework's System.Xml.Serialization does the work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Alnotor.DataCollection.Xml
{
	/// <summary>
	/// The assemblies whose public types may stand as the root of a document.
	/// </summary>
	public class TypeProvider
	{
		List<Assembly> assemblies = new List<Assembly>();

		public void AddAssembly(Assembly assembly)
		{
			if (!assemblies.Contains(assembly))
				assemblies.Add(assembly);
		}

		/// <summary>
		/// The first public type named so; null when none is.
		/// </summary>
		public Type GetType(string name)
		{
			foreach (Assembly assembly in assemblies)
				foreach (Type type in assembly.GetExportedTypes())
					if (type.Name == name)
						return type;
			return null;
		}
	}

	public class XmlSerializer
	{
		TypeProvider typeProvider = new TypeProvider();

		public TypeProvider TypeProvider
		{
			get { return typeProvider; }
		}

		public void Serialize(object obj, string path)
		{
			System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(obj.GetType());
			using (StreamWriter writer = new StreamWriter(path))
				serializer.Serialize(writer, obj);
		}

		/// <summary>
		/// Reads the object whose type the root element names.
		/// </summary>
		public object Deserialize(string xml)
		{
			using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
			{
				reader.MoveToContent();
				Type type = typeProvider.GetType(reader.LocalName);
				if (type == null)
					throw new InvalidOperationException("Unknown type " + reader.LocalName);
				return new System.Xml.Serialization.XmlSerializer(type).Deserialize(reader);
			}
		}
	}
}
