/*
 * Tests how a Record resolves its named properties: it reads values through the MasterRecord or
 * Record it was built from until a value is set on the record itself. A master record can also be
 * built on top of another master record. The tests also cover change notifications raised through
 * PropertyChanged and case-insensitive unique tags. The shared static masterRecord is rebuilt in
 * SetUp before each test and cleared in TearDown. That matters because several tests add
 * properties to it, bump its version or change its values, and those changes must not carry over
 * into the next test.
 */
using System;

using NUnit.Framework;

namespace RENNOTIX.Tools.Repository.Core.Tests
{
	using RENNOTIX.Tools.G2Utility;
	
	using System.Collections.Generic;

	[ TestFixture ]
	internal class RecordTests
	{
		// Actor Template
		private static readonly Version ACTOR_VERSION = new Version(1,0,0,0) ;
		/// <summary>
		/// Hint passed to the Record constructor in CreateRecord and ChangeMasterRecord, and read
		/// back through Hint_.
		/// </summary>
		private const  string          RECORD_HINT    = "Level - Target XYZ" ;  
		private const  string          ACTOR_TEMPLATE_NAME        = "Actor"     ;
		
		/// <summary>
		/// Lookups on records use these names, so they must match the names given to the master's
		/// properties in Setup.
		/// </summary>
		private const string NAME_PROPERTY       = "Name"      ;
		private const string NAME_PROPERTY_VALUE = "John Doe"  ;
		private const string AGE_PROPERTY        = "Age"       ;
		private const string ITEMS_PROPERTY      = "DroppedItems" ;

		/// <summary>
		/// Hobbies and Greatest Fear are not added in Setup; tests add them after records exist, to
		/// show that later additions become reachable.
		/// </summary>
		private const string HOBBIES_PROPERTY    = "Hobbies"      ;
		private const string HOBBY_1             = "Strolls on the beach" ;

		private const string FEAR_PROPERTY       = "Greatest Fear"        ;
		private const string FEAR                = "Discovering the meaninglessness of life"  ;

		// MasterRecord
		private static MasterRecord masterRecord ;

		[ SetUp ]
		public static void Setup()
		{
			var record = new MasterRecord
				{
					Name_    = ACTOR_TEMPLATE_NAME,
					Version_ = ACTOR_VERSION
				} ;
			
			// The values cover a string, a number, an int array and a Guid array. The Guids are
			// random on each run, so tests only check that the value converts to a set of Guid,
			// never its contents.
			record.AddProperties( new IDataBackedProperty[]
			                      {
			                      	DataBackedProperty.Create( NAME_PROPERTY     , NAME_PROPERTY_VALUE ),
			                      	DataBackedProperty.Create( AGE_PROPERTY      , 42                  ),
			                      	DataBackedProperty.Create( "Test"            , new[] { 2, 14, 28 } ),
			                      	DataBackedProperty.Create( ITEMS_PROPERTY    , new[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() } )
			                      },
			                      PropertyAddMode.DisallowDuplicates ) ;

			masterRecord = record ;
		}

		/// <summary>
		/// Clearing the field keeps one test's mutated master from reaching the next test.
		/// </summary>
		[ TearDown ]
		public static void TearDown()
		{
			masterRecord = null ;
		}

		[ Test ]
		public static void CreateRecord()
		{
			var record = new Record( masterRecord, RECORD_HINT ) ;
			Assert.That( record.Hint_, Is.EqualTo( RECORD_HINT ) ) ;
			// MasterRecordType reports the master's Name_, here "Actor".
			Assert.That( record.MasterRecordType, Is.EqualTo( masterRecord.Name_ ) ) ;

			{
				var propertyResult = record.AccessProperty( NAME_PROPERTY ) ;
				Assert.That( propertyResult.IsValid ) ;

				Assert.That( propertyResult.Payload.ValueType, Is.EqualTo( typeof(string) ) ) ;
			}

			{
				var propertyResult = record.AccessProperty( AGE_PROPERTY ) ;
				Assert.That( propertyResult.IsValid ) ;

				// Age was created from 42, so reading it as a number is expected to succeed.
				Assert.That( propertyResult.Payload.ValueAsNumber().HasSucceeded ) ;
			}

			{
				var propertyResult = record.AccessProperty( ITEMS_PROPERTY ) ;
				Assert.That( propertyResult.IsValid ) ;
				Assert.That( propertyResult.Payload.ValueAsSetOfGuid().HasSucceeded ) ;
			}
		}

		[ Test ]
		public static void ChangeMasterRecord()
		{
			// The record is created before Hobbies and Greatest Fear exist on the master.
			var record = new Record( masterRecord, RECORD_HINT ) ;

			{
				var propertyResult = record.AccessProperty( HOBBIES_PROPERTY ) ;
				// Looking up a name the master lacks yields an invalid result rather than an
				// exception.
				Assert.That( propertyResult.IsInvalid ) ;

				var propertyResult2 = record.AccessProperty( FEAR_PROPERTY ) ;
				Assert.That( propertyResult2.IsInvalid ) ;
			}

			masterRecord.AddProperties( new IDataBackedProperty[]
			                            {
			                            	DataBackedProperty.Create( HOBBIES_PROPERTY, new[] { HOBBY_1, "Building Ships in Bottles", "Watching the Footy" } ),
			                            	DataBackedProperty.Create( FEAR_PROPERTY, FEAR )
			                            },
			                            PropertyAddMode.DisallowDuplicates ) ;

			masterRecord.Version_ = new Version( masterRecord.Version_.Major,
			                                     masterRecord.Version_.Minor,
			                                     masterRecord.Version_.Build,
			                                     masterRecord.Version_.Revision+1) ;
			
			{
				var propertyResult = record.AccessProperty( HOBBIES_PROPERTY ) ;

				Assert.That( propertyResult.IsValid ) ;
				// The string array is read back as a set of strings; only membership of HOBBY_1 is
				// asserted, not order or count.
				var setResult = propertyResult.Payload.ValueAsSetOfString() ;

				Assert.That( setResult.IsValid ) ;
				Assert.That( setResult.Payload, Contains.Item( HOBBY_1 ) ) ;
			}

			{
				var propertyResult = record.AccessProperty( FEAR_PROPERTY ) ;

				Assert.That( propertyResult.IsValid ) ;
				Assert.That( propertyResult.Payload.ValueAsString().Payload, Is.EqualTo( FEAR ) ) ;
			}
		}

		[ Test ]
		public static void ReadDefaultValues()
		{
			var record = new Record( masterRecord, "An Actor" ) ;

			{
				var propertyResult = record.AccessProperty( NAME_PROPERTY ) ;

				Assert.That( propertyResult.IsValid ) ;
				var stringResult = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.IsValid ) ;

				Assert.That( stringResult.Payload, Is.EqualTo( NAME_PROPERTY_VALUE ) ) ;
			}

			// A second record on the same master reads the same default, so the default is not
			// consumed by the first record.
			var record2 = new Record( masterRecord, "Another Actor" ) ;

			{
				var propertyResult = record2.AccessProperty( NAME_PROPERTY ) ;

				Assert.That( propertyResult.IsValid ) ;
				var stringResult = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.IsValid ) ;

				Assert.That( stringResult.Payload, Is.EqualTo( NAME_PROPERTY_VALUE ) ) ;
			}
		}
		
		[ Test ]
		public static void ChangeValue()
		{
			// Sentinel that differs from any real property name, including the empty name asserted
			// later, so "no event" can be told apart.
			const string NO_PROPERTY_CHANGED = "<No property changed>" ;

			string lastChangedPropertyName = NO_PROPERTY_CHANGED ;

			Action resetLastChangedPropertyName = delegate
				{
					lastChangedPropertyName = NO_PROPERTY_CHANGED ;
				} ;

			var record = new Record( masterRecord, "An Actor" ) ;
			// Only the last reported name is kept; an earlier event in the same step would be
			// overwritten.
			record.PropertyChanged += (sender, args) => lastChangedPropertyName = args.PropertyName ;

			record.Hint_ = "A different hint" ;
			Assert.That( lastChangedPropertyName, Is.EqualTo( "Hint_" ) ) ;

			resetLastChangedPropertyName() ;

			// Only the final reported name is checked, so this does not show whether AddRange
			// raises one event or one per tag.
			record.Tags_.AddRange( new[] { "Some Tag", "Some other Tag", "Foo" } ) ;
			Assert.That( lastChangedPropertyName, Is.EqualTo( "Tags_" ) ) ;

			resetLastChangedPropertyName() ;

			var record2 = new Record( masterRecord, "Another Actor" ) ;

			// AccessProperty also resolves the record's own Hint_ member, and setting it through
			// the payload raises "Hint_" just like the setter above.
			record.AccessProperty( "Hint_" ).Payload.Set( "Koarl" ) ;
			Assert.That( lastChangedPropertyName, Is.EqualTo( "Hint_" ) ) ;

			resetLastChangedPropertyName() ;

			{
				// Changing Hint_ leaves the Name property at the master's default for both
				// records.
				var propertyResult = record.AccessProperty( NAME_PROPERTY ) ;
				Assert.That( propertyResult.IsValid ) ;
				var stringResult = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.IsValid ) ;

				Assert.That( stringResult.Payload, Is.EqualTo( NAME_PROPERTY_VALUE ) ) ;
			}

			{
				var propertyResult = record2.AccessProperty( NAME_PROPERTY ) ;
				Assert.That( propertyResult.IsValid ) ;
				var stringResult = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.IsValid ) ;

				Assert.That( stringResult.Payload, Is.EqualTo( NAME_PROPERTY_VALUE ) ) ;
			}
		}

		[ Test ]
		public static void ChangeDefaultValue()
		{
			const string NO_PROPERTY_CHANGED = "<No property changed>" ;

			// One capture per record, so the test can tell which record raised an event.
			string lastChangedPropertyNameRecord    = NO_PROPERTY_CHANGED ;
			string lastChangedPropertyNameAnotherRecord = NO_PROPERTY_CHANGED ;

			Action resetLastChangedPropertyName = delegate
				{
					lastChangedPropertyNameRecord    = NO_PROPERTY_CHANGED ;
					lastChangedPropertyNameAnotherRecord = NO_PROPERTY_CHANGED ;
				} ;

			var record = new Record( masterRecord, "An Actor" ) ;
			record.PropertyChanged += (sender, args) => lastChangedPropertyNameRecord = args.PropertyName ;

			var record2 = new Record( masterRecord, "Another Actor" ) ;
			record2.PropertyChanged += (sender, args) => lastChangedPropertyNameAnotherRecord = args.PropertyName ;
			
			{
				// Setting the value on the master makes each record still using the default raise
				// PropertyChanged with the property's name.
				var propertyResult = masterRecord.AccessProperty(NAME_PROPERTY);
				propertyResult.Payload.Set("Jane Doe");
				Assert.That( lastChangedPropertyNameRecord,        Is.EqualTo( NAME_PROPERTY) ) ;
				Assert.That( lastChangedPropertyNameAnotherRecord, Is.EqualTo( lastChangedPropertyNameRecord ) ) ;

				resetLastChangedPropertyName();
			}

			// Setting the value on the record itself raises PropertyChanged with an empty name,
			// which by INotifyPropertyChanged convention means all properties changed. The other
			// record raises nothing, because the master is untouched.
			record.AccessProperty(NAME_PROPERTY).Payload.Set("Koarl") ;
			Assert.That( lastChangedPropertyNameRecord,           Is.EqualTo( "" ) ) ;
			Assert.That( lastChangedPropertyNameAnotherRecord, Is.EqualTo( NO_PROPERTY_CHANGED ) ) ;

			resetLastChangedPropertyName() ;

			{
				var propertyResult = record.AccessProperty( NAME_PROPERTY ) ;
				Assert.That( propertyResult.IsValid ) ;
				var stringResult = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.IsValid ) ;
				// The record now holds its own value, "Koarl".
				Assert.That( stringResult.Payload, Is.EqualTo( "Koarl" ) ) ;
			}

			{
				var propertyResult = record2.AccessProperty( NAME_PROPERTY ) ;
				Assert.That( propertyResult.IsValid ) ;
				var stringResult = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.IsValid ) ;
				// record2 still reads through to the master's updated default, "Jane Doe".
				Assert.That( stringResult.Payload, Is.EqualTo( "Jane Doe" ) ) ;
			}

		}

		[ Test ]
		public static void EnforceUniqueTags()
		{
			// Two duplicate tags passed to the constructor, then three more adds in different
			// letter cases, still leave one tag. So both uniqueness and Contains compare tags
			// without regard to case.
			var record = new Record( masterRecord, "An Actor", "A Tag", "A Tag") ;
			record.Tags_.Add( "A Tag" )	;
			
			record.Tags_.Add( "A Tag" ) ;
			record.Tags_.Add( "A Tag".ToLower() ) ;
			record.Tags_.Add( "A Tag".ToUpper() ) ;

			Assert.That( record.Tags_.Count, Is.EqualTo( 1 ) ) ;
			Assert.That( record.Tags_.Contains( "A Tag".ToLower() ), Is.True ) ;
		}
		
		[ Test ]
		public static void MasterRecordDeference()
		{
			// A master record built on the shared one reads the base's properties; properties
			// added to it stay local to it.
			var extendMasterRecord = new MasterRecord(masterRecord) ;

			var record         = new Record( masterRecord,       "Regular Record" ) ;
			var deferRecord    = new Record( extendMasterRecord, "Deferring to deferring Master Record" ) ;
			
			extendMasterRecord.AddProperties( new IDataBackedProperty[]
			                                  {
			                                  	DataBackedProperty.Create( HOBBIES_PROPERTY, new[] { HOBBY_1, "Building Ships in Bottles", "Watching the Footy" } ),
			                                  	DataBackedProperty.Create( FEAR_PROPERTY, FEAR )
			                                  },
			                                  PropertyAddMode.DisallowDuplicates ) ;

			{
				// The record on the base master does not see properties that were added only to
				// the extending master.
				var propertyResult = record.AccessProperty( HOBBIES_PROPERTY ) ;
				Assert.That( propertyResult.IsInvalid ) ;

				var propertyResult2 = record.AccessProperty( FEAR_PROPERTY ) ;
				Assert.That( propertyResult2.IsInvalid ) ;
			}

			{
				var propertyResult = deferRecord.AccessProperty( HOBBIES_PROPERTY ) ;     Assert.That( propertyResult.IsValid ) ;
				var setResult      = propertyResult.Payload.ValueAsSetOfString() ;        Assert.That( setResult.IsValid ) ;
				Assert.That( setResult.Payload, Contains.Item( HOBBY_1 ) ) ;
			}
			{
				var propertyResult = deferRecord.AccessProperty( FEAR_PROPERTY ) ;         Assert.That( propertyResult.IsValid ) ;
				var stringResult   = propertyResult.Payload.ValueAsString() ;              Assert.That( stringResult.Payload, Is.EqualTo(FEAR) ) ;
			}

			{
				// A value set on the base master reaches both the direct record and, through the
				// extending master, deferRecord.
				var propertyResult = masterRecord.AccessProperty(NAME_PROPERTY) ;
				propertyResult.Payload.Set("Koarl") ;
			}
			{
				var propertyResult = record.AccessProperty(NAME_PROPERTY) ;
				var stringResult   = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.Payload, Is.EqualTo("Koarl")) ;
			}

			{
				var propertyResult = deferRecord.AccessProperty(NAME_PROPERTY) ;
				var stringResult   = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.Payload, Is.EqualTo("Koarl")) ;
			}

			// A value set on deferRecord overrides only that record; the record on the base master
			// keeps "Koarl".
			deferRecord.AccessProperty(NAME_PROPERTY).Payload.Set("Fraunz") ;
			Assert.That( record.AccessProperty(NAME_PROPERTY).Payload.ValueAsString().Payload, Is.EqualTo("Koarl")) ;
			Assert.That( deferRecord.AccessProperty(NAME_PROPERTY).Payload.ValueAsString().Payload, Is.EqualTo("Fraunz")) ;
		}

		[ Test ]
		public static void RecordDeferrence()
		{
			// The extra properties go on the master before any record exists. Both records are
			// then built: master, then record, then deferRecord.
			masterRecord.AddProperties( new IDataBackedProperty[]
			                            {
			                            	DataBackedProperty.Create( HOBBIES_PROPERTY, new[] { HOBBY_1, "Building Ships in Bottles", "Watching the Footy" } ),
			                            	DataBackedProperty.Create( FEAR_PROPERTY, FEAR )
			                            },
			                            PropertyAddMode.DisallowDuplicates ) ;

			var record         = new Record( masterRecord, "Regular Record" ) ;
			// A Record can itself serve as the source, so lookups pass from deferRecord to record
			// and then to the master.
			var deferRecord    = new Record( record,       "Deferring to Record" ) ;
			{
				var propertyResult = deferRecord.AccessProperty( HOBBIES_PROPERTY ) ;     Assert.That( propertyResult.IsValid ) ;
				var setResult      = propertyResult.Payload.ValueAsSetOfString() ;        Assert.That( setResult.IsValid ) ;
				Assert.That( setResult.Payload, Contains.Item( HOBBY_1 ) ) ;
			}
			{
				var propertyResult = deferRecord.AccessProperty( FEAR_PROPERTY ) ;         Assert.That( propertyResult.IsValid ) ;
				var stringResult   = propertyResult.Payload.ValueAsString() ;              Assert.That( stringResult.Payload, Is.EqualTo(FEAR) ) ;
			}

			{
				var propertyResult = masterRecord.AccessProperty(NAME_PROPERTY) ;
				propertyResult.Payload.Set("Koarl") ;
			}
			{
				var propertyResult = record.AccessProperty(NAME_PROPERTY) ;
				var stringResult   = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.Payload, Is.EqualTo("Koarl")) ;
			}

			{
				var propertyResult = deferRecord.AccessProperty(NAME_PROPERTY) ;
				var stringResult   = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.Payload, Is.EqualTo("Koarl")) ;
			}

			// A sibling record on the same master, used below to show that overrides on another
			// chain do not reach it.
			var anotherRecord = new Record( masterRecord, "Another Regular Record" ) ;
			{
				var propertyResult = anotherRecord.AccessProperty(NAME_PROPERTY) ;
				var stringResult   = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.Payload, Is.EqualTo("Koarl")) ;
			}

			// Setting on the middle record reaches deferRecord, which has no value of its own, but
			// not the master or the sibling.
			record.AccessProperty(NAME_PROPERTY).Payload.Set("Fraunz") ;
			{
				var propertyResult = record.AccessProperty(NAME_PROPERTY) ;
				var stringResult   = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.Payload, Is.EqualTo("Fraunz")) ;
			}
			{
				var propertyResult = deferRecord.AccessProperty(NAME_PROPERTY) ;
				var stringResult   = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.Payload, Is.EqualTo("Fraunz")) ;
			}
			{
				var propertyResult = masterRecord.AccessProperty(NAME_PROPERTY) ;
				var stringResult   = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.Payload, Is.EqualTo("Koarl")) ;
			}
			{
				var propertyResult = anotherRecord.AccessProperty(NAME_PROPERTY) ;
				var stringResult   = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.Payload, Is.EqualTo("Koarl")) ;
			}

			// The value set on the end of the chain stays there: record keeps "Fraunz" and the
			// master keeps "Koarl".
			deferRecord.AccessProperty(NAME_PROPERTY).Payload.Set("ShaQuaan") ;
			{
				var propertyResult = record.AccessProperty(NAME_PROPERTY) ;
				var stringResult   = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.Payload, Is.EqualTo("Fraunz")) ;
			}
			{
				var propertyResult = deferRecord.AccessProperty(NAME_PROPERTY) ;
				var stringResult   = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.Payload, Is.EqualTo("ShaQuaan")) ;
			}
			{
				var propertyResult = masterRecord.AccessProperty(NAME_PROPERTY) ;
				var stringResult   = propertyResult.Payload.ValueAsString() ;
				Assert.That( stringResult.Payload, Is.EqualTo("Koarl")) ;
			}

			// The sibling still reads the master's "Koarl" after both overrides in the other
			// chain.
			Assert.That( anotherRecord.AccessProperty(NAME_PROPERTY).Payload.ValueAsString().Payload, Is.EqualTo("Koarl")) ;
		}
	}
}
