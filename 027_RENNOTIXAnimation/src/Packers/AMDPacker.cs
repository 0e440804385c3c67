/*
 * Packs one take of an animation's metadata into a binary AMDTake, chosen by the take name in the
 * source resource id. OnPackResource deserializes the whole animation, finds the take ignoring
 * case, and converts each event track. Legacy and engine events stay in a track named after their
 * source track. Events with a consumer id are regrouped into one track per consumer, shared across
 * all source tracks. Duplicate plain events are dropped, and ConvertCustomData turns engine event
 * data into objects while recording referenced resources on the header; a missing take still
 * yields an empty take.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RENNOTIX.Animation.Model;
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Tools.Exchange;
using System.IO;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Animation.Packers
{
    public class AMDPacker : PackerBase
    {
        /// <summary>
        /// ATMD is the resource type PackerBase puts into each output header; the constructor fills
        /// the imported model service before any packing runs.
        /// </summary>
        public AMDPacker()
            : base("ATMD")
        {
            CompositionHost.SatisfyImportsOnce(this);
        }

        protected override Byte[] OnPackResource(ResourceID source, ResourceID target)
        {
            // Lowercasing both ids makes the parsed take name lowercase; the take lookup below
            // ignores case as well.
            source = new ResourceID(source.ToString().ToLowerInvariant());
            target = new ResourceID(target.ToString().ToLowerInvariant());

            // RootParameters such as '/walk.take' gives LastIndexOf('.') = 5 and Substring(1, 4) =
            // 'walk'; the value needs a dot after the leading slash.
            String takeName = source.RootParameters;
            takeName = takeName.Substring(1, takeName.LastIndexOf(".") - 1); // the RootParameters starts w/ the '/', remove it
            // '/.x' gives Substring(1, 0), an empty name, which is reported, and nothing is
            // packed.
            if (EnumerableUtil.IsEmpty(takeName))
            {
                PackerContext.ReportError("Expected take name root parameter in the resource id: " + source);
                return null;
            }

            AnimationTake take = null;
            AMDTake amdTake = new AMDTake();

            // load the animation and get the take
            using (Stream animStream = Singleton<ResourceDatabase>.Instance.LoadResource(source.Root, 100))
            {
                // If deserialization fails, the inner exception's message is reported when there
                // is one, and nothing is packed.
                AnimationMetadata animation;
                try
                {
                    animation = _modelService.DeserializeAnimation(animStream);
                }
                catch (Exception ex)
                {
                    // The inner exception message is reported where the deserializer wrapped
                    // its failure.
                    PackerContext.ReportError("Could not deserialize animation: " + (ex.InnerException ?? ex).Message);
                    return null;
                }
                // Null when no take name matches; the else branch below still writes an empty
                // take.
                take = animation.Takes.FirstOrDefault(t => t.Name.Equals(takeName, StringComparison.InvariantCultureIgnoreCase));
            }

            if (take != null)
            {
                // go through and convert all of the event tracks
                // game specific events are grouped together into as few event tracks as possible.
                // only the first instance of the first track of any given LegacyGame event that we see will be pulled out
                var legacyTracks = new Dictionary<string, AMDEventTrack>();
                // One helper is shared by every custom data conversion in this take.
                var helper = new PropertyInfoHelper(new Set<ResourceID>());
                foreach (AnimationEventTrack track in take.EventTracks)
                {
                    AMDEventTrack amdEventTrack = new AMDEventTrack();
                    // Events without a consumer id stay in a track named by the source track's
                    // runtime name.
                    amdEventTrack.Name = track.TrackType.RuntimeName;
                    foreach (AnimationEvent anEvent in track.Events)
                    {
                        // Names beginning with '_Legacy' take their id from an 'm_nEventID'
                        // property, or 0 without one. They carry no custom data and copy Duration
                        // without checking HasDuration.
                        if (anEvent.EventType.Name.StartsWith("_Legacy"))
                        {
                            var legacyEvent = new AMDEvent();
                            legacyEvent.EventId = 0;
                            var prop = anEvent.Properties.FirstOrDefault(p => p.Name == "m_nEventID");
                            if (prop != null && prop.Value != null)
                            {
                                legacyEvent.EventId = Convert.ToUInt32(prop.Value);
                            }
                            legacyEvent.StartFraction = (float)anEvent.StartFraction;
                            legacyEvent.Duration = (float)anEvent.Duration;
                            if (!ContainsDuplicateEvent(amdEventTrack.Events, legacyEvent))
                            {
                                amdEventTrack.Events.Add(legacyEvent);
                            }
                        }
                        else if (anEvent.EventType.ConsumerId != null) // game specific event
                        {
                            AMDEventTrack gameEventTrack;
                            // A consumer track is created on first use and collects events from
                            // every source track of the take, so one consumer yields one output
                            // track.
                            if (!legacyTracks.TryGetValue(anEvent.EventType.ConsumerId, out gameEventTrack))
                            {
                                gameEventTrack = new AMDEventTrack();
                                gameEventTrack.Name = anEvent.EventType.ConsumerId;
                                legacyTracks.Add(anEvent.EventType.ConsumerId, gameEventTrack);
                            }
                            var amdEvent = new AMDEvent();
                            // Consumer events always carry id 0, so duplicates among them are told
                            // apart only by fraction, duration and custom data.
                            amdEvent.EventId = 0;
                            amdEvent.StartFraction = (float)anEvent.StartFraction;
                            amdEvent.Duration = anEvent.HasDuration ? (float)anEvent.Duration : 0;
                            amdEvent.CustomData = ConvertCustomData(anEvent, helper);
                            if (!ContainsDuplicateEvent(gameEventTrack.Events, amdEvent))
                            {
                                gameEventTrack.Events.Add(amdEvent);
                            }
                        }
                        else if (anEvent.EventType.EventId > 0) // does it have an event ID? if so, it's an engine event
                        {
                            var legacyEvent = new AMDEvent();
                            legacyEvent.EventId = (UInt32)anEvent.EventType.EventId;
                            legacyEvent.StartFraction = (float)anEvent.StartFraction;
                            legacyEvent.Duration = anEvent.HasDuration ? (float)anEvent.Duration : 0;
                            legacyEvent.CustomData = ConvertCustomData(anEvent, helper); ;
                            if (!ContainsDuplicateEvent(amdEventTrack.Events, legacyEvent))
                            {
                                amdEventTrack.Events.Add(legacyEvent);
                            }
                        }
                        else
                        {
                            // Zero or negative ids are reported, the event is skipped, and packing
                            // continues.
                            PackerContext.ReportError("Event type '" + anEvent.EventType.Name + "' has invalid event id = " + anEvent.EventType.EventId);
                        }
                    }
                    // Tracks left with no events are dropped, so track indexes count only the kept
                    // tracks.
                    if (amdEventTrack.Events.Count > 0)
                    {
                        // Only the first kept sync track sets SyncTrackIndex, while it is still
                        // -1. With an empty first track and a sync second track, the index is 0.
                        if (track.TrackType.IsSyncTrack && amdTake.SyncTrackIndex == -1)
                        {
                            amdTake.SyncTrackIndex = amdTake.EventTracks.Count;
                        }
                        // Sorts the track's events by ascending start fraction through
                        // CompareFraction.
                        amdEventTrack.Events.Sort(sortComparer);
                        amdTake.EventTracks.Add(amdEventTrack);
                    }
                }

                // now output any legacy game events we found
                foreach (AMDEventTrack legacyTrack in legacyTracks.Values)
                {
                    // Consumer tracks follow all kept source tracks and do not go through
                    // sortComparer, so their events stay in collection order.
                    amdTake.EventTracks.Add(legacyTrack);
                }
            }
            else
            {
                PackerContext.ReportMessage("Take '" + takeName + "' doesn't have any metadata");

                // we still need to write out the empty AMDTake
            }

            // serialize
            BinarySerializer serializer = new BinarySerializer();
            // The converters fix the binary form of strings, lists, object custom data, type names
            // and resource ids; the last converter is built with the current ResourceHeader.
            serializer.RegisterCustomSerializer(new StringToZStringCustomSerializer());
            serializer.RegisterCustomSerializer(new ListToTArrayCustomSerializer());
            serializer.RegisterCustomSerializer(new ObjectToZVariantCustomSerializer());
            serializer.RegisterCustomSerializer(new TypenameToTypeIDCustomSerializer(false));
            serializer.RegisterCustomSerializer(new BinarySerializationHelper.ResourceIDToResourcePtrCustomSerializer(ResourceHeader));
            // The returned bytes let PackerBase write the header and then this data.
            return serializer.Serialize(amdTake);
        }

        /// <summary>
        /// An event counts as a duplicate only when start fraction, id and duration match exactly
        /// and neither side has custom data, so events with custom data are always kept. For
        /// example, two id-7 events at 0.5 with duration 0 collapse into one.
        /// </summary>
        private bool ContainsDuplicateEvent(List<AMDEvent> events, AMDEvent ev)
        {
            return (events.FirstOrDefault( dup => dup.StartFraction == ev.StartFraction && dup.EventId == ev.EventId && dup.Duration == ev.Duration && dup.CustomData == null && ev.CustomData == null) != null);
        }

        /// <summary>
        /// Returns null for event types without an engine data type. Otherwise the model service
        /// builds a serialized value and its dynamic type for the current platform, and the value
        /// is converted into a concrete object.
        /// </summary>
        private Object ConvertCustomData(AnimationEvent e, PropertyInfoHelper propHelper)
        {
            if (e.EventType.EngineDataType != null)
            {
                List<ResourceID> referencedResources;
                DynamicType dt = null;
                SerializedValue sv = null;
                try
                {
                    sv = _modelService.ConstructEngineEventDataSerializedValue(e, out dt, Platform, out referencedResources);
                }
                catch (Exception ex)
                {
                    // The error is reported and rethrown, which aborts the whole pack; PackerBase
                    // still clears its state.
                    PackerContext.ReportError(ex.ToString());

                    throw ex;
                }

                // A null value is reported, and the event is kept with null custom data.
                if (sv == null)
                {
                    PackerContext.ReportError("Invalid engine type '" + e.EventType.EngineDataType + "' for event '" + e.DisplayName + "'");
                    return null;
                }
               
                // Reached only with a value, so the out list from the service call is assigned;
                // each resource it lists is recorded on the output header.
                foreach (ResourceID rid in referencedResources)
                {
                    AddReferencedResource(rid);
                }

                try
                {
                    return SerializedValueConverter.ConvertToConcreteType(sv, dt, propHelper);
                }
                catch (Exception ex)
                {
                    PackerContext.ReportError(ex.ToString());
                    throw ex;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Orders events by start fraction: 0.25 against 0.5 gives Math.Sign(-0.25) = -1, so the
        /// earlier event sorts first.
        /// </summary>
        class CompareFraction : IComparer<AMDEvent>
        {
            public int Compare(AMDEvent x, AMDEvent y)
            {
                return Math.Sign(x.StartFraction - y.StartFraction);
            }
        }

        /// <summary>
        /// The comparer holds no state, so one shared instance serves every sort.
        /// </summary>
        private static CompareFraction sortComparer = new CompareFraction();

        /// <summary>
        /// Filled by CompositionHost.SatisfyImportsOnce in the constructor; every deserialization
        /// and data conversion goes through it.
        /// </summary>
        [Import]
        AnimationModelService _modelService;
    }
}
