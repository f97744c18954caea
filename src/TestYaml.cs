/*
 * At start, builds a bag holding 1000 items, then logs its serialized size and a round-tripped
 * copy under YAML and again under protobuf, to compare the two formats.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;
using System.IO;
using ProtoBuf.Meta;

using ProtoField = ProtoBuf.ProtoMemberAttribute;

public class TestYaml : MonoBehaviour
{
	/// <summary>
	/// ProtoInclude tag 100 lets protobuf write a Bag where an Item is expected and restore the
	/// subtype on reading; the tag must not equal one of Item's field numbers.
	/// </summary>
	[ProtoContract]
	[ProtoInclude(100, typeof(Bag))]
	public class Item{
		[ProtoField(1)]
		public int Id;
		[ProtoField(2)]
		public string Name;
	};


	[ProtoContract]
	public class Bag : Item{
		[ProtoField(3)]
		public List<Item> Items;
	}

	/// <summary>
	/// Serializes into a MemoryStream and returns its whole contents as a new array.
	/// </summary>
	public static byte[] serializeProtoObject<T>(T obj){
		using (MemoryStream data = new MemoryStream()) {
			Serializer.Serialize(data, obj);
			return data.ToArray();
		}
	}

	public static T deserializeProtoObject<T>(byte[] bytes){
		using (MemoryStream data = new MemoryStream(bytes)) {
			return (T)Serializer.Deserialize<T>(data);
		}
	}

	void Start()
	{
		List<Item> items = new List<Item>();
		for (int i = 0; i < 1000; i++){
			Item tmpItem = new Item(){Id = i+1, Name = "item" + (i+1)};
			items.Add(tmpItem);
		}

		Bag bag = new Bag(){Id = 9999999, Name = "bag", Items = items};

		var yamlSerializer = new System.Yaml.Serialization.YamlSerializer ();
	    string yaml = yamlSerializer.Serialize (bag);
		Debug.Log(yaml.Length);
		// Logs the first object that the YAML deserializer returns.
		Debug.Log(yamlSerializer.Deserialize(yaml)[0]);


		// The generic type Bag sets the root type, so the protobuf round trip comes back as a Bag
		// with its item list.
		byte[] bytes = serializeProtoObject<Bag>(bag);
		Debug.Log(bytes.Length);
		Debug.Log(deserializeProtoObject<Bag>(bytes));
	}

	void Update()
	{
	}
}
