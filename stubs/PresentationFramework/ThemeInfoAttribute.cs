// Test-only stand-in for WPF's PresentationFramework assembly, which Mono doesn't have. It holds only the
// ThemeInfo attribute that MusicServer.exe carries, so that Mono can read the program's assembly attributes
// (it reads them all to find InternalsVisibleTo) when the tests use its internal classes. The program
// itself runs on .NET's real WPF; only the test project copies this assembly beside itself.
namespace System.Windows
{
    /// <summary>
    /// Where theme resource dictionaries are located.
    /// </summary>
    public enum ResourceDictionaryLocation
    {
        None,
        SourceAssembly,
        ExternalAssembly
    }

    /// <summary>
    /// Says where an assembly's theme resource dictionaries are located.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ThemeInfoAttribute : Attribute
    {
        public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation)
        {
        }
    }
}
