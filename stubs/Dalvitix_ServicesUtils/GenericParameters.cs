// Stand-in for the Dalvitix services utilities: a bag of named parameters handed between services.
using System.Collections.Generic;

namespace Dalvitix_ServicesUtils
{
	public class GenericParameters
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		public void AddParameter(string key, object value)
		{
			parameters[key] = value;
		}

		public object TryGetParamterValue(string key, object defaultValue)
		{
			object value;
			return parameters.TryGetValue(key, out value) ? value : defaultValue;
		}

		public void CopyTo(GenericParameters target)
		{
			foreach (KeyValuePair<string, object> parameter in parameters)
			{
				target.parameters[parameter.Key] = parameter.Value;
			}
		}
	}
}
