/*
 * Holds a format string and its arguments and runs string.Format only when the text is first read,
 * caching it afterwards; a null format or null arguments become an empty string or an empty array.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace RENNOTIX.Tools.Base
{
    public class DeferredString
    {
        public static DeferredString Format( string format, params object[] args )
        {
            G2Debug.AssertNotNull( format );
            return new DeferredString( format, args );
        }

        public string Content => ToString();

        public IEnumerable<object> Args => args;

        public static implicit operator DeferredString( string content )
        {
            // Braces are doubled so that plain text formats back to itself; a null string is
            // reported through G2Debug and becomes empty.
            return Format( content?.Replace( "{", "{{" ).Replace( "}", "}}" ) );
        }

        public override string ToString()
        {
            return formattedString ?? (formattedString = string.Format( format, args ));
        }

        private DeferredString( string format, object[] args )
        {
            this.format = format ?? string.Empty;
            this.args = args ?? new object[0];
        }

        private readonly string format;
        private readonly object[] args;
        private         string formattedString;
    }
}
