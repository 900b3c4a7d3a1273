using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using IxtaVel.Common;

namespace IxtaVel
{
    /// <summary>
    /// Answer of every LanteTor operation: code (0 done, 109 session expired, 10000.. sign-in codes), status, text and data.
    /// </summary>
    public class WebGenericResponse
    {
        public int ResponseCode { get; set; }
        public bool ResponseStatus { get; set; }
        public string ResponseString { get; set; }
        public SLDataSet ResponseSLDataSet { get; set; }
    }
}

namespace IxtaVel.Common
{
    #region Data set

    /// <summary>Tables keyed "0", "1", ... in the order the service sends them.</summary>
    public class SLDataSet
    {
        public Dictionary<string, SLDataTable> Tables { get; set; } = new Dictionary<string, SLDataTable>();
    }

    /// <summary>Rows keyed "0", "1", ... in order.</summary>
    public class SLDataTable
    {
        public Dictionary<string, SLDataRow> Rows { get; set; } = new Dictionary<string, SLDataRow>();
    }

    /// <summary>Cell texts by column name; a missing column reads as null.</summary>
    [JsonConverter(typeof(SLDataRowConverter))]
    public class SLDataRow : Dictionary<string, string>
    {
        public new string this[string strColumnName]
        {
            get { string strValue; return TryGetValue(strColumnName, out strValue) ? strValue : null; }
            set { base[strColumnName] = value; }
        }
    }

    /// <summary>Reads a row whose cells may be strings, numbers, booleans or null; each becomes text.</summary>
    internal class SLDataRowConverter : JsonConverter<SLDataRow>
    {
        public override SLDataRow Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            SLDataRow objRow = new SLDataRow();
            using (JsonDocument objDoc = JsonDocument.ParseValue(ref reader))
            {
                if (objDoc.RootElement.ValueKind != JsonValueKind.Object)
                    return null;
                foreach (JsonProperty p in objDoc.RootElement.EnumerateObject())
                    objRow[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()
                        : p.Value.ValueKind == JsonValueKind.Null ? null : p.Value.GetRawText();
            }
            return objRow;
        }

        public override void Write(Utf8JsonWriter writer, SLDataRow value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, new Dictionary<string, string>(value), options);
        }
    }

    #endregion
}
