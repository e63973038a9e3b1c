using System.Runtime.CompilerServices;

// The tests reach the custom-property writers, which are internal.
[assembly: InternalsVisibleTo("OAS.Tests")]
