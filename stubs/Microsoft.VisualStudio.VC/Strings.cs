// Stand-in for the string resources of Visual Studio's C++ package: the quick info labels that
// AdornmentFactory.CountCommentLines tells apart from comment text.
namespace Microsoft.VisualStudio.VC
{
    public static class Strings
    {
        public static string QuickInfo_MacroExpandsTo => "Expands to:";
        public static string QuickInfo_DocumentationSearch => "Search Documentation";
        public static string QuickInfo_OnlineSearch => "Search Online";
        public static string AdditionalOverloadPlural => "+{0} overloads";
        public static string AdditionalOverloadSingular => "+{0} overload";
    }
}
