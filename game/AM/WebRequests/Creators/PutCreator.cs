/*
 * Builds a PUT request from a byte array captured at construction, either passed in or UTF-8
 * encoded from a string. Every attempt calls Create, which makes a fresh raw upload handler over
 * the same bytes and applies the content type only when it is non-empty.
 */
using System.Text;
using UnityEngine.Networking;

namespace AM.WebRequests.Creators
{
    public class PutCreator : IWebRequestCreator
    {
        private readonly byte[] m_data;
        private readonly string m_contentType;

        public PutCreator(string data, string contentType = null)
        {
            m_data = Encoding.UTF8.GetBytes(data);
            m_contentType = contentType;
        }

        public PutCreator(byte[] data, string contentType = null)
        {
            m_data = data;
            m_contentType = contentType;
        }

        public UnityWebRequest Create(string url)
        {
            var uploadHandler = new UploadHandlerRaw(m_data);
            // Without a content type, the handler keeps whatever default it has.
            if (!string.IsNullOrEmpty(m_contentType))
            {
                uploadHandler.contentType = m_contentType;
            }

            return new UnityWebRequest(url, UnityWebRequest.kHttpVerbPUT) { uploadHandler = uploadHandler };
        }
    }
}
