namespace SourceCodeValidator
{	// enum ErrorType
	// Enumerates the possible source code errors.
	public enum ErrorType
	{
		/// <summary>
		/// Values are used as keys when enabling or reporting each check, so reordering may change
		/// their meaning.
		/// </summary>
		General,						// Errors that have no defined type.
		FileInMultipleProjects,			// The same file was present in multiple projects.
		MissingProjectFile,				// Project referenced a file that does not exist.
		MissingInclude,					// Project contains a file that contains a missing include.
		AngleBrackets,					// Include file uses angle brackets, which is only for system-level files.
		IncludeFromInternal,			// Include file refers to an 'internal' file out of its normal scope.
		IllegalDependency,				// Include file refers to a project that is not a legal dependency.
		/// <summary>
		/// Enables listing cycles among the legal project dependencies.
		/// </summary>
		ValidateLegalDependency,		// No project can have a dependency that would cause a cycle.
		DependencySummary				// Output summary of dependencies
	} // end enum ErrorType
} // end namespace SourceCodeValidator
