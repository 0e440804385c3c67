/*
 * Stores a DateTime as a child element m_nValue holding a file time, the count of 100-nanosecond
 * ticks in UTC, and converts it back with FromFileTimeUtc.
 */
#region

using System;
using System.Xml;

#endregion

namespace RENNOTIX.Tools.Exchange.TypeInfo {
    internal class TimeTypeInfo : TypeInfoBase {
        public TimeTypeInfo()
            : base(typeof (DateTime), "ZTime") {}

        public override object DeserializeXml(XmlNode node, G2XmlSerializer serializer) {
            var rawTime = long.Parse(node.SelectSingleNode("m_nValue").InnerText);
            var date = DateTime.FromFileTimeUtc(rawTime);
            return date;
        }

        public override void SerializeXml(object o, Type type, XmlWriter writer, G2XmlSerializer serializer) {

            long time;
            var date = (DateTime) o;
            // ToFileTimeUtc throws for dates before the file-time epoch, so DateTime.MinValue is
            // written as 0; reading 0 returns the epoch, not MinValue.
            if (date == DateTime.MinValue)
                time = 0;
            else
                time = date.ToFileTimeUtc();
            writer.WriteElementString("m_nValue", time.ToString());
        }
    }
}
