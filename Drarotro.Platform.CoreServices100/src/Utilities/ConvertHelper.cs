/*
 * UTF-8 conversions between strings and byte arrays. Decoding also removes every NUL character, so
 * zero-padded buffers come back without them.
 */
using System;
using System.Text;

namespace Drarotro.Platform.CoreServices100.Utilities {
    public sealed class ConvertHelper {
        private ConvertHelper() { }
        public static byte[] StringToByteArray( string value ) {
            return new UTF8Encoding().GetBytes( value );
        }
        public static string ByteArrayToString( byte[] value ) {
            return new UTF8Encoding().GetString( value ).Replace( "\0", null );
        }
    }
}
