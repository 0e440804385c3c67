/*
 * Classifies each message, by its index, its time stamp or its kind, with a ClipType value chosen
 * by the selected rule; the rule and its two counts are stored as XML attributes.
 */
namespace RENNOTIX.Tools.TraceViewer
{
    using System;
    using System.Xml.Serialization;
    using Trace;
    using Base;

    public sealed class LoadCondition
    {
        [XmlAttribute]
        public int LastNMessagesCount { get; set; }

        [XmlAttribute]
        public int LastNSecondsCount { get; set; }

        [XmlAttribute]
        public LoadConditionType Type { get; set; }

        public ClipType IsLastMessage(
            int messageIndex,
            TraceMessage message,
            DateTime startTimeUTC)
        {
            switch (this.Type)
            {
                case LoadConditionType.All:
                   return ClipType.NotLastMessage;
                case LoadConditionType.LastNMessages:
                   // The index is 0-based: with a count of 3, indices 0 and 1 give NotLastMessage
                   // and index 2 gives LastMessage, and a count of 0 or 1 gives LastMessage at
                   // index 0.
                   if (messageIndex + 1 < this.LastNMessagesCount)
                   {
                       return ClipType.NotLastMessage;
                   }

                   return ClipType.LastMessage;
                case LoadConditionType.LastNSeconds:
                   // Age is measured back from the start time; a message exactly N seconds old
                   // still counts, and older ones give AfterLastMessage.
                   var timeInterval = startTimeUTC - message.TimeStamp;
                   if (timeInterval.TotalSeconds <= this.LastNSecondsCount)
                   {
                       return ClipType.NotLastMessage;
                   }

                   return ClipType.AfterLastMessage;
                case LoadConditionType.Nothing:
                   return ClipType.AfterLastMessage;
                case LoadConditionType.SinceTraceSinkStart:
                   if (!message.IsTraceSinkStartupMessage)
                   {
                      return ClipType.NotLastMessage;
                   }

                   return ClipType.LastMessage;
                default:
                   // An unknown type raises a debug failure and is then treated like All.
                   G2Debug.Fail(string.Format("Unknown condition type {0}", this.Type));
                   return ClipType.NotLastMessage;
            }
        }
    }
}
