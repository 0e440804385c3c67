/*
 * Plain data holder for a reference to a work unit and its parent object.
 */
using System;

namespace G2RalbetroDataExporterAPI
{
    public class WorkUnitRef
    {
        public Guid guid;
        public RalbetroObjectRef parentObjRef;
        public string parentObjName = String.Empty;
        public string virtualSubpath;
        public RalbetroObjectRef conversionRef;
    }
}
