// The resource server (221) uses the scanner's ID mapping and job processor.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("resourceserver")]
