#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using RENNOTIX.Tools.G2Utility;

using SourceCodeValidator.Data;

#endregion
#pragma warning disable 162 // Disable warnings about unreachable code

namespace SourceCodeValidator
{	// class Validator
	// Validates various rules about projects and source code.
	internal class Validator
	{
		#region Methods

		// constructor
		// Initializes the object.
		public Validator( SolutionInfo data, Context cxt )
		{
			solutionInfo = data;
			context = cxt;
			// A missing key yields null, so fall back to a quoted "A" -> "B" format; {0} is the
			// including project and {1} the included one.
			dependencySummaryFormatString = cxt.iniFile.GetValue( "application", "DependencySummaryFormatString" );

			if( dependencySummaryFormatString == null )
			{
				dependencySummaryFormatString = "\"{0}\" -> \"{1}\"";
			}
		} // end constructor

		// Validate
		// Performs the validation.
		public bool Validate()
		{
			bool passed = true;
			int projectFileCount = 0;
			ProjectInfo[] projects = solutionInfo.GetAllProjects();

			foreach( ProjectInfo project in projects )
			{
				foreach( ProjectFileInfo includer in project.GetAllFiles() )
				{
					++projectFileCount;

					foreach( KeyValuePair<ProjectFileInfo, int> include in includer.Includes )
					{
						if( !IsValidInclude( project, includer, include.Key, include.Value ) )
						{
							passed = false;
						}
					}
				}
			}

			if( context.CheckForError( ErrorType.DependencySummary ) )
			{
				// Each key is already a formatted pair, so formatting it again only substitutes
				// {0}..; printed least frequent first. Counts accumulate even when
				// IllegalDependency errors are switched off.
				foreach( KeyValuePair<string, int> kv in dependencyCount.OrderBy( kv => kv.Value ) )
				{
					context.Message( string.Format( kv.Key, kv.Value ) );
				}
			}

			if( context.CheckForError( ErrorType.ValidateLegalDependency ) )
			{
				var projectDependencies = new Dictionary<string, HashSet<string>>();

				for( int dependentIndex = 0; dependentIndex < projects.Length; ++dependentIndex )
				{
					for( int dependeeIndex = 0; dependeeIndex < projects.Length; ++dependeeIndex )
					{
						// Adds every project as a key, even one with no legal dependees, so
						// FindCycles can look up the state of any node it reaches.
						projectDependencies.GetValueOrAddNew( projects[dependentIndex].name );

						// Self-pairs are tested too, so a project listed as legal for itself shows
						// up as a one-node cycle.
						if( Validator.IsLegalLibraryDependency( context, projects[dependentIndex].name, projects[dependeeIndex].name ) )
						{
							projectDependencies[projects[dependentIndex].name].Add( projects[dependeeIndex].name );
						}
					}
				}

				var cycles = Validator.FindCycles( projectDependencies );

				if( cycles.Count > 0 )
				{
					Console.WriteLine( "cycles found in legal dependencies:" );
				}

				foreach( var cycle in cycles )
				{
					Console.WriteLine( String.Join( " -> ", cycle.ToArray() ) + " ->" );
				}
			}

			context.Message( "\n" );
			context.Message( context.errorCount + " errors (" + projects.Length + " projects, " + projectFileCount + " project files checked)." );
			return passed;
		} // end Validate

		// IsLegalLibraryDependency
		// Returns whether 'dependentProject' is a legal dependency of 'project'.
		private static bool IsLegalLibraryDependency( HashSet<string> legalDependencies, string dependentProject )
		{
			if( legalDependencies.Contains( dependentProject ) )
			{
				return true;
			}
			else
			{
				foreach( var dependency in legalDependencies )
				{
					// A trailing "*" is a prefix wildcard: "Core*" permits "Core", "CoreIO" and so
					// on.
					if( dependency.EndsWith( "*" ) && dependentProject.StartsWith( dependency.Substring( 0, dependency.Length - 1 ) ) )
					{
						return true;
					}
				}
			}

			return false;
		} // end IsLegalLibraryDependency

		// IsLegalLibraryDependency
		// Returns whether 'dependentProject' is a legal dependency of 'project'.
		public static bool IsLegalLibraryDependency( Context context, string project, string dependentProject )
		{
			// Exact entries for the project are checked first; the wildcard table is only
			// consulted when they fail.
			if( Validator.IsLegalLibraryDependency( context.legalProjectDependencies.GetValueOrAddNew( project ), dependentProject ) )
			{
				return true;
			}

			foreach( var entry in context.wildcardLegalProjectDependencies )
			{
				// Keys matched here are project-name prefixes, so "App*" applies the same dependee
				// list to every project starting with "App".
				if( entry.Key.EndsWith( "*" )
				 && project.StartsWith( entry.Key.Substring( 0, entry.Key.Length - 1 ) )
				 && Validator.IsLegalLibraryDependency( entry.Value, dependentProject ) )
				{
					return true;
				}
			}

			return false;
		} // IsLegalLibraryDependency

		// IsValidInclude
		// Checks the specified include for validity and reports any errors.
		// Returns true if the include is valid, false if it is invalid.
		private bool IsValidInclude( ProjectInfo project, ProjectFileInfo includer, ProjectFileInfo includedFile, int includeLineNumber )
		{
			// Include files are only checked if they are not part of this project.
			if( includedFile.Project == project )
			{
				return true;
			}

			bool result = true;

			// Any path containing "_internal", folder or file name, counts as internal to the
			// project that owns it.
			if( includedFile.FullName.IndexOf( "_internal" ) != -1 )
			{
				if( context.CheckForError( ErrorType.IncludeFromInternal ) )
				{
					context.Error( ErrorType.IncludeFromInternal, includer.FullName, includeLineNumber, "internal file of '" + includedFile.Project.name + "'" );
					result = false;
				}
			}
			
			// Verify that the project containing 'includedFile' is a legal dependency of 'project'.
			if( !Validator.IsLegalLibraryDependency( context, project.name, includedFile.Project.name ) )
			{
				// The formatted pair doubles as the summary key, so two pairs that format to the
				// same text share one count.
				string kvKey = String.Format( dependencySummaryFormatString, project.name, includedFile.Project.name );

				if( !dependencyCount.ContainsKey( kvKey ) )
				{
					dependencyCount.Add( kvKey, 1 );

				}
				else
				{
					dependencyCount[kvKey] += 1;
				}

				if( context.CheckForError( ErrorType.IllegalDependency ) )
				{
					context.Error( ErrorType.IllegalDependency, includer.FullName, includeLineNumber, "illegal dependency from '" + project.name + "' to '" + includedFile.Project.name + "'" );
					result = false;
				}
			}

			return result;
		} // end IsValidInclude

		// FindCycles
		// Finds all cycles in the graph 'edges'.
		// Note that 'edges' is keyed by the originating node of each edge.
		// the destination nodes are stored in the HashSet.
		// Returns a list of lists, each list is a cycle exactly as it was
		// encountered in the original graph
		private static List<List<T>> FindCycles<T>( Dictionary<T, HashSet<T>> edges )
		{
			var listOfCycles = new List<List<T>>();

			// Only keys get a state; a dependee that is not itself a key would throw on lookup,
			// which is why Validate adds every project as a key.
			var nodeStates = edges.ToDictionary( kv => kv.Key, kv => NodeState.NotVisited );

			var traversalStack = new Stack<IEnumerator<T>>();

			if( edges.Keys.Count == 0 ) { return listOfCycles; }

			var currentEdges = edges.Keys.GetEnumerator();

			// Edges is non-empty here, so the first MoveNext always succeeds and Current is valid.
			currentEdges.MoveNext();

			traversalStack.Push( currentEdges );

			while( true )
			{
				// The top enumerator's Current is the node being visited; the stack below it is
				// the path from the root.
				var currentNode = traversalStack.Peek().Current;
				var nodeState = nodeStates[currentNode];

				if( nodeState == NodeState.NotVisited )
				{
					nodeStates[currentNode] = NodeState.OnCurrentPath;
					traversalStack.Push( edges[currentNode].GetEnumerator() );
				}
				else if( nodeState == NodeState.OnCurrentPath )
				{
					// Walks the stack from the top back to the earlier occurrence of the node,
					// then reverses it, giving the cycle in path order without repeating the start
					// node.
					listOfCycles.Add( new List<T>( traversalStack.Select( e => e.Current ).TakeWhile( ( n, i ) => i == 0 || !( n.Equals( currentNode ) ) ).Reverse() ) );
				}

				// Exhausted enumerators are popped; the node whose children were just finished
				// becomes Visited, so it is never re-entered or reported again.
				while( !traversalStack.Peek().MoveNext() )
				{
					traversalStack.Pop();
					if( traversalStack.Count == 0 )
					{
						return listOfCycles;
					}
					// Leaving a node marks it Visited rather than NotVisited, so each cycle is
					// found from the first path that reaches it only.
					nodeStates[traversalStack.Peek().Current] = NodeState.Visited;
				}
			}
		}

		#endregion

		#region Types

		enum NodeState
		{
			NotVisited,
			Visited,
			OnCurrentPath
		}

		#endregion

		#region Data

		// The number of times illegal dependencies have tripped.
		Dictionary<string, int> dependencyCount = new Dictionary<string, int>();
		string dependencySummaryFormatString;
		
		SolutionInfo solutionInfo;
		Context context;
		#endregion
	} // end class Validator
} // end namespace SourceCodeValidator
