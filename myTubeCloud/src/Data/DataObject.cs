using Newtonsoft.Json;
using System.IO;
using System.Text;

namespace myTube.Cloud.Data
{
	/// <summary>
	/// Base of the cloud data classes; turns a body into JSON and an answer back into an object.
	/// </summary>
	public abstract class DataObject
	{
		public static Stream ToJsonStream(object obj)
		{
			return new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj)));
		}
		public static T ToObject<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}
	}
}
