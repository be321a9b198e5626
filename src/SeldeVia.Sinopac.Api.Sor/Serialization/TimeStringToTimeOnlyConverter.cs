/*
 * Converts JSON strings in six-digit 24-hour HHmmss form to TimeOnly and back, using the invariant
 * culture in both directions. A non-string or null token, or an empty string, raises
 * JsonReaderException.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace SeldeVia.Sinopac.Api.Sor.Serialization;

public sealed class TimeStringToTimeOnlyConverter : JsonConverter<TimeOnly>
{
    public override TimeOnly ReadJson(JsonReader reader, Type objectType, TimeOnly existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.String && reader.Value != null)
        {
            string timeString = reader.Value.ToString();

            if (!string.IsNullOrEmpty(timeString))
            {
                // ParseExact throws FormatException, not JsonReaderException, for text that does
                // not match the pattern exactly: "153005" gives 15:30:05, while "93005" fails
                // because HH needs two digits.
                return TimeOnly.ParseExact(timeString, "HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
            else
            {
                throw new JsonReaderException("Unexpected time string value. " + timeString);
            }
        }
        else
        {
            throw new JsonReaderException("Unexpected token type: " + reader.TokenType);
        }
    }

    public override void WriteJson(JsonWriter writer, TimeOnly value, JsonSerializer serializer)
    {
        // Seconds are kept and any fraction is dropped, so 09:30:05.7 is written as "093005".
        string timeString = value.ToString("HHmmss", CultureInfo.InvariantCulture);
        writer.WriteValue(timeString);
    }
}
