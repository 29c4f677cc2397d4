/*
 * Stand-in for the Jayrock JSON library (served by no registry): only the members the suite
 * calls, handing the work on to Newtonsoft.Json. Public fields are read and written, enums by name.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jayrock.Json
{
    public class JsonException : Exception
    {
        public JsonException(string message, Exception inner) : base(message, inner) { }
    }
}

namespace Jayrock.Json.Conversion
{
    public static class JsonConvert
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() }
        };

        /// <summary>Reads the first JSON value of the text onto a new object of the type; what follows it is ignored.</summary>
        public static object Import(Type type, string text)
        {
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(text)))
                {
                    if (!reader.Read())
                        throw new JsonException("The text holds no JSON value.", null);
                    return JsonSerializer.Create(settings).Deserialize(reader, type);
                }
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                // A name that the enum lacks: callers look for "requested value" in the text.
                bool badName = e.GetBaseException() is ArgumentException;
                throw new JsonException(badName ? "Cannot import the requested value: " + e.GetBaseException().Message : e.Message, e);
            }
        }

        public static string ExportToString(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value, settings);
        }
    }
}
