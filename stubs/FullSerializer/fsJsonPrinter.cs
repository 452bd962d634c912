// Stand-in for the FullSerializer plug-in (FullSerializer.fsJsonPrinter): an fsData tree to JSON
// text, indented or on one line. Newtonsoft.Json writes the text; doubles always keep a fraction or
// exponent so that they parse back as doubles.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace FullSerializer
{
	public static class fsJsonPrinter
	{
		public static string PrettyJson(fsData data)
		{
			return Print(data, Formatting.Indented);
		}

		public static string CompressedJson(fsData data)
		{
			return Print(data, Formatting.None);
		}

		private static string Print(fsData data, Formatting formatting)
		{
			var text = new StringWriter(CultureInfo.InvariantCulture);
			using (var writer = new JsonTextWriter(text))
			{
				writer.Formatting = formatting;
				writer.Indentation = 4;
				writer.IndentChar = ' ';
				writer.FloatFormatHandling = FloatFormatHandling.Symbol;
				Write(writer, data);
			}
			return text.ToString();
		}

		private static void Write(JsonTextWriter writer, fsData data)
		{
			if (data == null || data.IsNull)
			{
				writer.WriteNull();
			}
			else if (data.IsBool)
			{
				writer.WriteValue(data.AsBool);
			}
			else if (data.IsInt64)
			{
				writer.WriteValue(data.AsInt64);
			}
			else if (data.IsDouble)
			{
				writer.WriteValue(data.AsDouble);
			}
			else if (data.IsString)
			{
				writer.WriteValue(data.AsString);
			}
			else if (data.IsList)
			{
				writer.WriteStartArray();
				foreach (fsData item in data.AsList)
				{
					Write(writer, item);
				}
				writer.WriteEndArray();
			}
			else
			{
				writer.WriteStartObject();
				foreach (KeyValuePair<string, fsData> pair in data.AsDictionary)
				{
					writer.WritePropertyName(pair.Key);
					Write(writer, pair.Value);
				}
				writer.WriteEndObject();
			}
		}
	}
}
