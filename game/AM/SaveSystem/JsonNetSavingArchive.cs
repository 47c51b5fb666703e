/*
 * Json.NET backend for saving. Every structure and primitive call from the base class is written
 * straight to a JsonTextWriter over the given text writer, with no buffering of its own. Calls
 * must come in valid JSON order, with a key before each object member and matching begin and end
 * calls, because the writer enforces its own state and throws otherwise.
 */
using System.IO;
using Newtonsoft.Json;

namespace AM.SaveSystem
{
    public sealed class JsonNetSavingArchive : JsonSavingArchive
    {
        #region Instance fields
        // JSON text writer.
        private JsonTextWriter m_writer;
        #endregion

        #region Constructors
        public JsonNetSavingArchive(TextWriter writer, ArchiveVersion version, IReferenceResolver resolver = null) : base(version, resolver)
        {
            m_writer = new JsonTextWriter(writer);
        }
        #endregion

        #region JsonSavingArchive
        #region Begin/End
        protected override void Key(string key)
        {
            m_writer.WritePropertyName(key);
        }

        protected override void BeginObject()
        {
            m_writer.WriteStartObject();
        }

        protected override void EndObject()
        {
            m_writer.WriteEndObject();
        }

        protected override void BeginArray()
        {
            m_writer.WriteStartArray();
        }

        protected override void EndArray()
        {
            m_writer.WriteEndArray();
        }
        #endregion

        #region Value<T>
        protected override void Value()
        {
            // Writes JSON null, which the loader reports as TokenType.Null.
            m_writer.WriteNull();
        }

        protected override void Value(bool value)
        {
            m_writer.WriteValue(value);
        }

        protected override void Value(long value)
        {
            m_writer.WriteValue(value);
        }

        protected override void Value(double value)
        {
            m_writer.WriteValue(value);
        }

        protected override void Value(string value)
        {
            m_writer.WriteValue(value);
        }
        #endregion

        protected override void OnDispose()
        {
            // Closing flushes the JSON, completes any open containers and, by default, closes the
            // wrapped text writer too.
            m_writer?.Close();
            (m_writer as System.IDisposable)?.Dispose();
            m_writer = null;
        }
        #endregion
    }
}
