using System.Collections.Generic;

namespace TelmeVex
{
    /// <summary>
    /// Defines a generic interface for a cross-plaform data record structure.
    /// </summary>
    public interface INxDataRecord
    {
        /// <summary>
        /// Returns the value of the named field; valid names are those listed by EnumFieldNames.
        /// </summary>
        object GetField( string name );
        IEnumerable<string> EnumFieldNames();
    }
}
