using System;
using System.Runtime.Serialization;
using System.Xml;

namespace Agent.Infrastructure
{
	/// <summary>
	/// The service and the panel share the data assemblies, so a type that is not declared as
	/// known goes on the wire by its full name and assembly and is loaded by them on the other side.
	/// </summary>
	public class WcfSharedTypeResolver : DataContractResolver
	{
		public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
		{
			if (knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace))
				return true;
			var dictionary = new XmlDictionary();
			typeName = dictionary.Add(type.FullName);
			typeNamespace = dictionary.Add(type.Assembly.FullName);
			return true;
		}

		public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
		{
			return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null)
				?? Type.GetType(typeName + ", " + typeNamespace, false);
		}
	}
}
