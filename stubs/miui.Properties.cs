// Stand-in for the host program's UI resources (miui.Properties), not the real host: the strings
// the layout library reads, in plain English.
namespace miui.Properties
{
    public static class Resources
    {
        public static string Message_Caption => "Layout";
        public static string Layout_EmptyFrame_DefaultText => "Empty Frame";
        public static string SmartText_BadXml => "The smart text alias file {0} could not be read: {1}";
    }
}
