// Stand-in for the JSON library that LauncherForm is written against: only JSON.JsonDecode.
// The framework's JavaScriptSerializer parses; this only converts its result to the types the
// callers cast to: object to Hashtable, array to ArrayList, number to double, true/false to bool,
// string, null. Text that is not JSON gives null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace JSON
{
	public class JSON
	{
		public static object JsonDecode(string json)
		{
			try
			{
				return Convert(new JavaScriptSerializer().DeserializeObject(json));
			}
			catch (Exception)
			{
				return null;
			}
		}
		
		static object Convert(object value)
		{
			if(value is IDictionary<string, object>)
			{
				Hashtable table = new Hashtable();
				foreach(KeyValuePair<string, object> pair in (IDictionary<string, object>) value)
					table[pair.Key] = Convert(pair.Value);
				return table;
			}
			if(value is string || value is bool || value == null)
				return value;
			if(value is IEnumerable)
			{
				ArrayList list = new ArrayList();
				foreach(object item in (IEnumerable) value)
					list.Add(Convert(item));
				return list;
			}
			return System.Convert.ToDouble(value);
		}
	}
}
