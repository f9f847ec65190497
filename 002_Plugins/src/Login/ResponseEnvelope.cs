using System.Collections.Generic;
using System.Text.Json;

namespace Login
{
    /// <summary>The content of a message envelope; each message type derives its fields from it.</summary>
    public class ResponseData
    {
    }

    /// <summary>The fields of a login request message (LoginRequest2 reads and writes them).</summary>
    public class LoginRequest : ResponseData
    {
        public string origin_ip;
        public string servicename;
        public string username;
        public string password;
        public string for_username;
        public string newpassword;
        public string authstatus;
        public string securesessionid;
        public string groupinfo_json;
        public string userinfo_json;
        public string ha;
        public string salt;
        public int hashlength;
    }

    /// <summary>
    /// A JSON message: TryParse reads a message text into its top-level fields (jsonp), ParseContent fills the
    /// content from them, SerializeBody writes the fields that SerializeFields gives as one JSON object.
    /// </summary>
    public class ResponseEnvelope
    {
        protected JsonFieldReader jsonp = new JsonFieldReader();
        private ResponseData _content;

        public virtual ResponseData GetContent()
        {
            return _content;
        }

        public void SetContent(ResponseData content)
        {
            _content = content;
        }

        public bool TryParse(string text)
        {
            return jsonp.Parse(text);
        }

        protected virtual void ParseContent()
        {
        }

        public virtual bool Load(string text)
        {
            if (!TryParse(text))
            {
                return false;
            }
            ParseContent();
            return true;
        }

        /// <param name="c">Put before each field and before the closing brace ("" for one line).</param>
        public virtual string SerializeFields(string c)
        {
            return string.Empty;
        }

        public virtual string SerializeBody(string c)
        {
            return SerializeFields(c) + c + "}";
        }
    }

    /// <summary>Writes one field of a JSON message.</summary>
    public static class FieldWriter
    {
        public static void AppendField(bool separate, ref string text, string name, string value, string c, bool quoted)
        {
            text += (separate ? "," : string.Empty) + c + JsonSerializer.Serialize(name) + ":"
                + (value == null ? "null" : quoted ? JsonSerializer.Serialize(value) : value);
        }
    }

    /// <summary>The top-level fields of a parsed JSON message (System.Text.Json does the parsing).</summary>
    public class JsonFieldReader
    {
        private Dictionary<string, JsonElement> _fields = new Dictionary<string, JsonElement>();

        public bool Parse(string text)
        {
            _fields.Clear();
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(text))
                {
                    if (document.RootElement.ValueKind != JsonValueKind.Object)
                    {
                        return false;
                    }
                    foreach (JsonProperty field in document.RootElement.EnumerateObject())
                    {
                        _fields[field.Name] = field.Value.Clone();
                    }
                }
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>The text of a string field, the JSON text of any other value, null when absent.</summary>
        public string GetText(string name)
        {
            JsonElement value;
            if (!_fields.TryGetValue(name, out value) || value.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }

        public int GetInt(string name, int defaultValue)
        {
            int number;
            return int.TryParse(GetText(name), out number) ? number : defaultValue;
        }
    }
}
