// The sequence model classes are internal; the tests in tests/134_RENNOTIXEditorViewSequenceEditor reach them.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
