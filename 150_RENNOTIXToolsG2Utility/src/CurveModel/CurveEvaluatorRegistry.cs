/*
 * Maps each curve evaluator type to a short serialization ID and a display name, and remembers the
 * order in which types were registered. The private constructor fills the registry with the
 * built-in evaluators, so the single instance already holds them. Register checks, through debug
 * asserts only, that the type implements ICurveEvaluator and that neither the type nor the ID is
 * taken yet. Lookups by type index the dictionary and throw for an unregistered type. Lookup by ID
 * scans every entry and returns null when none matches.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public sealed class CurveEvaluatorRegistry : Singleton<CurveEvaluatorRegistry>
	{
		private class Entry
		{
			public readonly Type   Type;
			public readonly string SerializationID;
			public readonly string DisplayName;

			public Entry( Type type, string serializationID, string displayName )
			{
				Type = type;
				SerializationID = serializationID;
				DisplayName     = displayName;
			}
		}

		/// <summary>
		/// Keyed by evaluator type, so each type has exactly one entry.
		/// </summary>
		private readonly Dictionary<Type, Entry> entries;
		/// <summary>
		/// Keeps registration order, which dictionary enumeration does not promise; EvaluatorTypes
		/// hands out this list itself, not a copy.
		/// </summary>
		private readonly List<Type>              regOrder;
		
		public void Register( Type evaluatorType, string serializationID, string displayName )
		{
			G2Debug.Assert( IsEvaluatorType( evaluatorType ) );
			G2Debug.Assert( !entries.ContainsKey( evaluatorType ) );
			// ID uniqueness is checked with the same linear scan that lookups use.
			G2Debug.Assert( FindEvaluatorTypeFromSerializationID( serializationID ) == null );

			entries.Add( evaluatorType, new Entry( evaluatorType, serializationID, displayName ) );
			regOrder.Add( evaluatorType );
		}

		public bool Contains( Type type )
		{
			return entries.ContainsKey( type );
		}

		public string GetSerializationID( Type evaluatorType )
		{
			return entries[evaluatorType].SerializationID;
		}
		
		public string GetDisplayName( Type evaluatorType )
		{
			return entries[evaluatorType].DisplayName;
		}

		public Type FindEvaluatorTypeFromSerializationID( string serializationID )
		{
			// Linear scan with ordinal, case-sensitive string comparison.
			foreach ( Entry entry in entries.Values )
			{
				if ( entry.SerializationID == serializationID )
				{
					return entry.Type;
				}
			}
			return null;
		}
		
		public IEnumerable<Type> EvaluatorTypes
		{
			get { return regOrder; }
		}

		private CurveEvaluatorRegistry()
		{
			entries = new Dictionary<Type, Entry>();
			regOrder = new List<Type>();
			
			// The order of these calls is the order EvaluatorTypes yields; changing an ID changes
			// which type a stored ID string resolves to.
			Register( typeof ( ConstantCurveEvaluator ),      "C",   "Constant" );
			Register( typeof ( LinearCurveEvaluator ),        "L",   "Linear" );
			Register( typeof ( SplineCurveEvaluator ),        "S",   "Spline" );
			Register( typeof ( Exponential1CurveEvaluator ),  "E1",  "Exponential 1" );
			Register( typeof ( Exponential2CurveEvaluator ),  "E2",  "Exponential 2" );
			Register( typeof ( Exponential3CurveEvaluator ),  "E3",  "Exponential 3" );
			Register( typeof ( Logarithmic1CurveEvaluator ),  "LG1", "Logarithmic 1" );
			Register( typeof ( Logarithmic2CurveEvaluator ),  "LG2", "Logarithmic 2" );
			Register( typeof ( Logarithmic3CurveEvaluator ),  "LG3", "Logarithmic 3" );
			Register( typeof ( SineCurveEvaluator ),          "SIN", "Sin" );
			Register( typeof ( SCurveEvaluator ),             "SC",  "S Curve" );
			Register( typeof ( Sqrt1CurveEvaluator ),         "Q1",  "Sqrt 1" );
			Register( typeof ( Sqrt2CurveEvaluator ),         "Q2",  "Sqrt 2" );
			Register( typeof ( Sqrt3CurveEvaluator ),         "Q3",  "Sqrt 3" );
		}
		
		private bool IsEvaluatorType( Type type )
		{
			return typeof ( ICurveEvaluator ).IsAssignableFrom( type );
		}
	}
}
