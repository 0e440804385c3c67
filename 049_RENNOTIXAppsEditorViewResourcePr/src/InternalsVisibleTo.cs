// The snapshot selection classes are internal; the tests in tests/049_RENNOTIXAppsEditorViewResourcePr reach them.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
