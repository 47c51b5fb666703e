/*
 * Json.NET backend for loading. The whole text is parsed into a token tree up front, and a single
 * cursor, m_currentValue, then walks that tree as Key, Index, Begin and End calls arrive. Key and
 * Index first climb from a finished value back to its containing object or array, then move the
 * cursor onto the requested child and report its kind. The primitive Value reads cast whatever
 * token the cursor is on. Callers must therefore pair each Key or Index with reading or opening
 * that child, and close each opened container with the matching End call.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AM.SaveSystem
{
    public sealed class JsonNetLoadingArchive : JsonLoadingArchive
    {
        #region Instance fields
        // Root JSON token.
        private JToken m_root;

        // Current JSON token.
        private JToken m_currentValue;
        #endregion

        #region Constructors
        public JsonNetLoadingArchive(TextReader reader, IReferenceResolver resolver = null) : base(resolver)
        {
            Init(reader);
        }

        public JsonNetLoadingArchive(TextReader reader, ArchiveVersion version, IReferenceResolver resolver = null) : base(version, resolver)
        {
            Init(reader);
        }

        private void Init(TextReader reader)
        {
            // DateParseHandling.None keeps date-like strings as plain strings, so the DateTime and
            // DateTimeOffset readers parse them with their own formats.
            using (var jsonReader = new JsonTextReader(reader) { DateParseHandling = DateParseHandling.None })
            {
                // Comments in the input are skipped, and only one JSON token, the root, is read.
                JsonLoadSettings settings = new JsonLoadSettings { CommentHandling = CommentHandling.Ignore, LineInfoHandling = LineInfoHandling.Ignore };
                m_root = JToken.ReadFrom(jsonReader, settings);
            }
            m_currentValue = m_root;
        }
        #endregion

        #region JsonLoadingArchive
        #region Begin/End
        protected override TokenType Key(string key)
        {
            // The cursor is left on the last value read. Climbing from value to property to object
            // returns it to the current object so the key is looked up there; for example, after
            // reading a in {"a":1,"b":2}, the cursor climbs back to the object before b is found.
            if (m_currentValue is JValue)
                m_currentValue = m_currentValue.Parent;
            if (m_currentValue is JProperty)
                m_currentValue = m_currentValue.Parent;
            JToken nextToken = m_currentValue[key];
            if (nextToken == null)
                return TokenType.None;
            m_currentValue = nextToken;
            return ToTokenType(m_currentValue.Type);
        }

        protected override TokenType Key(int index, out string key)
        {
            key = null;
            if (m_currentValue is JValue)
                m_currentValue = m_currentValue.Parent;
            if (m_currentValue is JProperty)
                m_currentValue = m_currentValue.Parent;
            // An index past the last child gives null, which ends the keys with None.
            JToken nextToken = m_currentValue.Children().ElementAtOrDefault(index);
            if (nextToken == null)
                return TokenType.None;
            // An object's children are JProperty tokens, so this overload expects the cursor to be
            // on an object; the cursor moves to the property's value, not to the property.
            key = ((JProperty)nextToken).Name;
            m_currentValue = ((JProperty)nextToken).Value;
            return ToTokenType(m_currentValue.Type);
        }

        protected override TokenType Index(int index)
        {
            // An array element's parent is the array itself, so a value that was just read climbs
            // straight back to the JArray before the next index is taken.
            if (m_currentValue is JValue)
                m_currentValue = m_currentValue.Parent;
            if (m_currentValue is JProperty)
                m_currentValue = m_currentValue.Parent;

            JToken nextToken = m_currentValue.Children().ElementAtOrDefault(index);
            if (nextToken == null)
                return TokenType.None;
            m_currentValue = nextToken;
            return ToTokenType(m_currentValue.Type);
        }

        /// <summary>
        /// Key or Index has already moved onto the object, so opening it only counts its
        /// properties; a token of another kind throws like the Value casts.
        /// </summary>
        protected override int BeginObject()
        {
            return ((JObject)m_currentValue).Count;
        }

        protected override void EndObject()
        {
            if (m_currentValue is JValue)
                m_currentValue = m_currentValue.Parent;
            if (m_currentValue is JProperty)
                m_currentValue = m_currentValue.Parent;
            // Climbs past the object from its last value read, or from the object itself when it
            // was empty. This leaves the cursor on the property that holds the object, which the
            // next Key call climbs past.
            if (m_currentValue is JObject)
                m_currentValue = m_currentValue.Parent;
        }

        protected override int BeginArray()
        {
            return ((JArray)m_currentValue).Count;
        }

        protected override void EndArray()
        {
            if (m_currentValue is JValue)
                m_currentValue = m_currentValue.Parent;
            if (m_currentValue is JProperty)
                m_currentValue = m_currentValue.Parent;
            if (m_currentValue is JArray)
                m_currentValue = m_currentValue.Parent;
        }
        #endregion

        #region Value<T>
        protected override bool Value(ref bool value)
        {
            value = (bool)m_currentValue;
            return true;
        }

        protected override bool Value(ref long value)
        {
            value = (long)m_currentValue;
            return true;
        }

        protected override bool Value(ref double value)
        {
            value = (double)m_currentValue;
            return true;
        }

        protected override bool Value(ref string value)
        {
            value = (string)m_currentValue;
            return true;
        }
        #endregion

        protected override void OnDispose()
        {
            m_root = null;
            m_currentValue = null;
        }
        #endregion

        private TokenType ToTokenType(JTokenType value)
        {
            switch (value)
            {
                case JTokenType.None: return TokenType.None;
                case JTokenType.Object:
                    return TokenType.Object;
                case JTokenType.Array:
                    return TokenType.Array;
                // Integer and Float both map to Number, so callers choose between the long and
                // double reads themselves.
                case JTokenType.Integer:
                case JTokenType.Float:
                    return TokenType.Number;
                case JTokenType.Boolean: return TokenType.Boolean;
                case JTokenType.Null: return TokenType.Null;
                case JTokenType.String:
                case JTokenType.Date:
                case JTokenType.Raw:
                case JTokenType.Bytes:
                case JTokenType.Guid:
                case JTokenType.Uri:
                case JTokenType.TimeSpan:
                    return TokenType.String;
                default: return TokenType.None;
            }
        }
    }
}
