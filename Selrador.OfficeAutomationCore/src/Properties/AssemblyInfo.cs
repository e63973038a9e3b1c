using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Selrador.OfficeAutomationCore.Tests")]
