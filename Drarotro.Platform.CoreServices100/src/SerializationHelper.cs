/*
 * Extension methods round-trip objects through XML strings with XmlSerializer. KnowledgeBase sends
 * a request XML to the ERPUsers AutoLogin operation at an address the caller chooses and returns
 * the service's string reply.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Drarotro.Platform.CoreServices100 {
	public static class SerializationHelper {
		public static string XmlSerializeToString( this object objectInstance ) {
			// The serializer is built from the runtime type, not the static one. Because GetType
			// is called on the instance, a null instance throws NullReferenceException.
			var serializer = new XmlSerializer( objectInstance.GetType() );
			var sb = new StringBuilder();

			using( TextWriter writer = new StringWriter( sb ) ) {
				serializer.Serialize( writer, objectInstance );
			}

			return sb.ToString();
		}

		public static T XmlDeserializeFromString<T>( this string objectData ) {
			return (T) XmlDeserializeFromString( objectData, typeof( T ) );
		}

		public static object XmlDeserializeFromString( this string objectData, Type type ) {
			var serializer = new XmlSerializer( type );
			object result;

			using( TextReader reader = new StringReader( objectData ) ) {
				result = serializer.Deserialize( reader );
			}

			return result;
		}
	}
    public static class KnowledgeBase
    {

        public static string ExecutaTopicId(string url,string requestXml)
        {
            using (var service = new ERPUsers.ERPUsers())
            {
                // Setting Url replaces the configured default address. The system proxy is then
                // used with the current user's credentials for proxy authentication.
                service.Url = url;
                service.Proxy = System.Net.WebRequest.GetSystemWebProxy();
                service.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                return service.AutoLogin(requestXml);
            }
        }
    }
}
