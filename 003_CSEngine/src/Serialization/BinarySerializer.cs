using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace CS.Engine.Serialization
{
	/// <summary>
	/// Writes an object graph through its data contracts as binary XML, and reads it back.
	/// Shared and circular references come back as they were. The stream stays open.
	/// </summary>
	public static class BinarySerializer
	{
		public static void Serialize<T>(T obj, Stream stream)
		{
			using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream, null, null, false))
				createSerializer<T>().WriteObject(writer, obj);
		}

		public static T Deserialize<T>(Stream stream)
		{
			// Not disposed: closing the reader would close the caller's stream.
			var reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max);
			return (T)createSerializer<T>().ReadObject(reader);
		}

		private static DataContractSerializer createSerializer<T>()
		{
			return new DataContractSerializer(typeof(T), new DataContractSerializerSettings { PreserveObjectReferences = true });
		}
	}
}
