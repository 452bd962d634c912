// Stand-in for the FullSerializer plug-in (FullSerializer.fsJsonParser): JSON text to an fsData
// tree. Newtonsoft.Json reads the text; whole numbers become Int64, other numbers doubles, and
// date-like strings stay strings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FullSerializer
{
	/// <summary>
	/// Reads the text with Newtonsoft.Json, skipping comments and keeping the last of repeated
	/// keys; anything but comments after the first value fails. Integers beyond Int64 become
	/// doubles, and objects and arrays are converted recursively.
	/// </summary>
	public static class fsJsonParser
	{
		// Throws when the text is not one JSON value.
		public static fsData Parse(string input)
		{
			fsData data;
			Parse(input, out data).AssertSuccess();
			return data;
		}

		private static fsResult Parse(string input, out fsData data)
		{
			data = fsData.Null;
			if (string.IsNullOrEmpty(input))
			{
				return fsResult.Fail("No input");
			}
			try
			{
				using (var reader = new JsonTextReader(new StringReader(input)))
				{
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					var settings = new JsonLoadSettings { CommentHandling = CommentHandling.Ignore, DuplicatePropertyNameHandling = DuplicatePropertyNameHandling.Replace };
					JToken token = JToken.ReadFrom(reader, settings);
					while (reader.Read())
					{
						if (reader.TokenType != JsonToken.Comment)
						{
							return fsResult.Fail("Unexpected content after the JSON value at line " + reader.LineNumber + ", position " + reader.LinePosition);
						}
					}
					data = ToData(token);
				}
			}
			catch (JsonException e)
			{
				return fsResult.Fail(e.Message);
			}
			return fsResult.Success;
		}

		private static fsData ToData(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var dict = fsData.CreateDictionary();
					foreach (var property in ((JObject)token).Properties())
					{
						dict.AsDictionary[property.Name] = ToData(property.Value);
					}
					return dict;
				case JTokenType.Array:
					var list = new List<fsData>();
					foreach (var item in (JArray)token)
					{
						list.Add(ToData(item));
					}
					return new fsData(list);
				case JTokenType.Integer:
					object value = ((JValue)token).Value;
					if (value is BigInteger)
					{
						return new fsData((double)(BigInteger)value);
					}
					return new fsData(Convert.ToInt64(value));
				case JTokenType.Float:
					return new fsData(Convert.ToDouble(((JValue)token).Value, System.Globalization.CultureInfo.InvariantCulture));
				case JTokenType.String:
					return new fsData((string)((JValue)token).Value);
				case JTokenType.Boolean:
					return new fsData((bool)((JValue)token).Value);
				case JTokenType.Null:
				case JTokenType.Undefined:
					return new fsData();
				default:
					throw new JsonReaderException("Unsupported JSON token " + token.Type);
			}
		}
	}
}
