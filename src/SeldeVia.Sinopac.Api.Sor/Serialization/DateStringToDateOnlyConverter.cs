/*
 * Reads JSON string dates in eight-digit yyyyMMdd form into DateOnly and writes DateOnly back in
 * the same form. Any other token, including JSON null, raises JsonReaderException naming the token
 * type; a string that is not such a date raises it naming the value.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace SeldeVia.Sinopac.Api.Sor.Serialization;

public sealed class DateStringToDateOnlyConverter : JsonConverter<DateOnly>
{
    public override DateOnly ReadJson(JsonReader reader, Type objectType, DateOnly existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.String && reader.Value != null)
        {
            string dateString = reader.Value.ToString();

            // A string of another length, or of eight characters that are no date in this pattern,
            // throws, with the value included in the message.
            if (!string.IsNullOrEmpty(dateString) && dateString.Length == 8) // Check for the expected format "yyyyMMdd"
            {
                // The invariant culture fixes how the digits are read, whatever the machine's
                // regional settings are.
                if (!DateTime.TryParseExact(dateString, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                    throw new JsonReaderException("Unexpected date string value. " + dateString);
                return DateOnly.FromDateTime(date);
            }
            else
            {
                throw new JsonReaderException("Unexpected date string value. " + dateString);
            }
        }
        else
        {
            throw new JsonReaderException("Unexpected token type: " + reader.TokenType);
        }
    }

    public override void WriteJson(JsonWriter writer, DateOnly value, JsonSerializer serializer)
    {
        string dateString = value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        writer.WriteValue(dateString);
    }
}
