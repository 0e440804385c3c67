/*
 * Keeps an editor entity's links to other engine entities as paired forward and backward records,
 * so each side of a link can be found from the other. Sync, CAS sync and init links are written to
 * both sets at once by their Add methods. Reference properties, reference arrays and pin
 * connections instead keep a count in the target's RTEBackRefs of how many times each source
 * points at it. Replacing a property first releases the old targets' counts and then adds the new
 * ones, and Unlink walks every kind of link to drop this entity from its partners' records.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    internal class EngineEntity
    {
        /// <summary>
        /// Each entity here has this one in its SyncBackRefs; AddSyncRef writes both sides and
        /// Unlink removes both.
        /// </summary>
        public HashSet<EngineEntity> SyncRefs = new HashSet<EngineEntity>();
        public HashSet<EngineEntity> SyncBackRefs = new HashSet<EngineEntity>();
		public HashSet<EngineEntity> CASSyncRefs = new HashSet<EngineEntity>();
		public HashSet<EngineEntity> CASSyncBackRefs = new HashSet<EngineEntity>();

		public HashSet<EngineEntity> InitRefs = new HashSet<EngineEntity>();
        public HashSet<EngineEntity> InitBackRefs = new HashSet<EngineEntity>();

        /// <summary>
        /// Unlink removes the same key from each exposed entity's Subset_ExposedBy, so both maps
        /// must use matching keys.
        /// </summary>
        public Dictionary<string,HashSet<EngineEntity>> Subset_Exposes = new Dictionary<string,HashSet<EngineEntity>>();
        public Dictionary<string,EngineEntity> Subset_ExposedBy = new Dictionary<string,EngineEntity>();

        /// <summary>
        /// Default struct equality compares both Target and ExposedEntity, which the Compare
        /// methods rely on; a default instance has IsNull true.
        /// </summary>
        public struct RTERef
        {
            public readonly EngineEntity Target;
            public readonly string ExposedEntity;

	        public RTERef(EngineEntity target, string exposedEntity)
        	{
                Target = target;
                ExposedEntity = exposedEntity;
	        }

            public bool IsNull
            {
                get { return Target == null; }
            }
        }


        /// <summary>
        /// A default instance has a null Target, which is what FindPinConnection returns when
        /// nothing matches.
        /// </summary>
        public struct PinConnection
        {
            public readonly EngineEntity Target;
            public readonly string TargetPin;
            public readonly bool OutPinForward;

            public PinConnection(EngineEntity Target, string TargetPin, bool OutPinForward)
            {
                this.Target = Target;
                this.TargetPin = TargetPin;
                this.OutPinForward = OutPinForward;
            }

            public bool IsNull
            {
                get { return Target == null; }
            }
        }



        public Dictionary<string,RTERef> RTERefProps = new Dictionary<string, RTERef>();
        public Dictionary<string,List<RTERef>> RTERefArrayProps = new Dictionary<string, List<RTERef>>();
        
        /// <summary>
        /// Counts, per source entity, the ref props, array slots and pin connections that point
        /// here; a source using this entity in two array slots holds 2, and the entry goes when the
        /// count returns to 0.
        /// </summary>
        public Dictionary<EngineEntity,int> RTEBackRefs = new Dictionary<EngineEntity, int>();

        public MultiMap<string, PinConnection> PinConnections = new MultiMap<string, PinConnection>();

        public Entity entity;
        public bool IsTypeless() { return entity.EntityType == null; }


        // ****** atomic refs ******
        public void AddSyncRef(EngineEntity target)
        {
            SyncRefs.Add(target);
            target.SyncBackRefs.Add(this);
        }

		public void AddCASSyncRef(EngineEntity target)
		{
			CASSyncRefs.Add(target);
			target.CASSyncBackRefs.Add(this);
		}

		public void AddInitRef(EngineEntity target)
        {
            InitRefs.Add(target);
            target.InitBackRefs.Add(this);
        }

        /// <summary>
        /// An eref with a null Target clears the property: the old target's count is released and
        /// nothing is stored.
        /// </summary>
        public void SetRTERefProp(string name, RTERef eref)
        {
            RTERef old;
            if (RTERefProps.TryGetValue(name, out old))
            {
                if (old.Target != null)
                    old.Target.RemoveRTEBackRef(this);

                RTERefProps.Remove(name);
            }

            if (eref.Target != null)
            {
                RTERefProps.Add(name, eref);
                eref.Target.AddRTEBackRef(this);
            }
        }

        /// <summary>
        /// A name with no stored ref gives false, even for an eref with a null Target.
        /// </summary>
        public bool CompareRTERefProp(string name, RTERef eref)
        {
            RTERef old;
            if (!RTERefProps.TryGetValue(name, out old))
                return false;

            return old.Equals(eref);
        }

        /// <summary>
        /// The given list object itself is stored, and each slot adds one count to its target.
        /// </summary>
        public void SetRTERefArrayProp(string name, List<RTERef> array)
        {
            List<RTERef> old;
            if (RTERefArrayProps.TryGetValue(name, out old))
            {
                foreach (RTERef r in old)
                    r.Target.RemoveRTEBackRef(this);

                RTERefArrayProps.Remove(name);
            }

            // An empty list clears the property, as a null Target does for single refs.
            if (array.Count > 0)
            {
                RTERefArrayProps.Add(name, array);
                foreach (RTERef r in array)
                    r.Target.AddRTEBackRef(this);
            }
        }

        public bool CompareRTERefArrayProp(string name, List<RTERef> array)
        {
            List<RTERef> old;
            if (!RTERefArrayProps.TryGetValue(name, out old))
                return false;

            // True only for the same refs in the same order; since empty lists are never stored,
            // comparing against an empty list gives false.
            return old.SequenceEqual(array);
        }

        public void AddPinConnection(string sourcePin, PinConnection conn)
        {
            PinConnections.Add(sourcePin, conn);
            // Each call adds one count, so adding the same connection twice leaves a count of 2
            // that needs two removals.
            conn.Target.AddRTEBackRef(this);
        }

        public void RemovePinConnection(string sourcePin, PinConnection conn)
        {
            PinConnections.Remove(sourcePin, conn);
            conn.Target.RemoveRTEBackRef(this);
        }

        public PinConnection FindPinConnection(RENNOTIX.Tools.Editor.Model.PinConnection connection)
        {
            List<PinConnection> list;
            if (!PinConnections.TryGetValues((connection).FromPinName, out list))
                return new PinConnection();

            // Matches on the target's entity ID and pin name; with no match, Find returns a
            // default PinConnection whose IsNull is true.
            return ( list.Find(c => { return c.Target.entity.ID == connection.ToEntity && c.TargetPin == connection.ToPinName; } ));
        }


        /// <summary>
        /// Only the partners' records are changed; this entity's own collections keep their
        /// contents.
        /// </summary>
        public void Unlink()
        {
            // remove all backrefs..

            // sync
            foreach (EngineEntity refe in SyncRefs)
            {
                refe.SyncBackRefs.Remove(this);    
            }
            foreach (EngineEntity refe in SyncBackRefs)
            {
                refe.SyncRefs.Remove(this);    
            }

			// casSync
			foreach (EngineEntity refe in CASSyncRefs)
			{
				refe.CASSyncBackRefs.Remove(this);
			}
			foreach (EngineEntity refe in CASSyncBackRefs)
			{
				refe.CASSyncRefs.Remove(this);
			}

			// init
			foreach (EngineEntity refe in InitRefs)
            {
                refe.InitBackRefs.Remove(this);    
            }
            foreach (EngineEntity refe in InitBackRefs)
            {
                refe.InitRefs.Remove(this);    
            }

            // Subsets
            foreach (KeyValuePair<string, HashSet<EngineEntity>> subset in Subset_Exposes)
            {
                foreach (EngineEntity refe in subset.Value)
                {
                    refe.Subset_ExposedBy.Remove(subset.Key);
                }
            }

            // rte ref props
            foreach (RTERef rte in RTERefProps.Values)
            {
                rte.Target.RemoveRTEBackRef(this);
            }

            // rte array ref props
            foreach (List<RTERef> rteArray in RTERefArrayProps.Values)
            {
                foreach (RTERef rte in rteArray)
                {
                    rte.Target.RemoveRTEBackRef(this);
                }
            }

            // pin connections
            foreach (PinConnection conn in PinConnections.Values)
            {
                conn.Target.RemoveRTEBackRef(this);
            }
        }

        public void AddRTEBackRef(EngineEntity entity)
        {
             if (RTEBackRefs.ContainsKey(entity))
                RTEBackRefs[entity]++;
            else
                RTEBackRefs.Add(entity, 1);
        }

        public void RemoveRTEBackRef(EngineEntity entity)
        {
            // The indexer throws KeyNotFoundException for an entity that was never added, so each
            // removal must pair with an earlier AddRTEBackRef.
            if (--RTEBackRefs[entity] == 0)
                RTEBackRefs.Remove(entity);
        }
    }

}
