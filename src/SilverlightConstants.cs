/*
 * Holds the string constants that the Silverlight capture code compares against. They are grouped
 * by kind: two module file names, a window-handle prefix and suffix, native window class names, a
 * UI Automation element name, UI Automation class names and automation ids. In the capture classes
 * here, the expander button, header and close button automation ids are how tree items and windows
 * pick out specific children.
 */
namespace Capture.Silverlight
{
    /// <summary>
    /// Constants used by the silverlight capture mechanism.
    /// </summary>
    public static class SilverlightConstants
    {
        /// <summary>
        /// These are public const values, so their text is copied into every assembly compiled
        /// against them. A change only reaches those callers once they are rebuilt.
        /// </summary>
        public const string DLL_AGCORE = "agcore.dll";
        public const string DLL_CORECLR = "coreclr.dll";

        public const string SILVERLIGHT2_WINDOWHANDLE_PREFIX = "ATL:";
        public const string SILVERLIGHT2_WINDOWHANDLE_SUFFIX = "2ED8";

        /// <summary>
        /// Several window class names reappear below as UI Automation class names with identical
        /// text. They are separate constants, so editing one leaves its twin unchanged.
        /// </summary>
        public const string WINDOWCLASSNAME_GECKOPLUGINWINDOW = "GeckoPluginWindow";
        public const string WINDOWCLASSNAME_INTERNER_EXPLORER_SERVER = "Internet Explorer_Server";
        public const string WINDOWCLASSNAME_MICROSOFTSILVERLIGHT = "MicrosoftSilverlight";
        public const string WINDOWCLASSNAME_MOZILLACONTENTWINDOWCLASS = "MozillaContentWindowClass";

        public const string UIANAME_SILVERLIGHT_CONTROL = "Silverlight Control";

        public const string UIACLASSNAME_CALENDARDAYBUTTON = "CalendarDayButton";
        public const string UIACLASSNAME_DATEPICKER = "DatePicker";
        public const string UIACLASSNAME_GECKOPLUGINWINDOW = "GeckoPluginWindow";
        public const string UIACLASSNAME_INTERNET_EXPLORER_SERVER = "Internet Explorer_Server";
        public const string UIACLASSNAME_MICROSOFTSILVERLIGHT = "MicrosoftSilverlight";
        public const string UIACLASSNAME_POPUP = "Popup";
        public const string UIACLASSNAME_REPEATBUTTON = "RepeatButton";
        public const string UIACLASSNAME_SCROLLVIEWER = "ScrollViewer";

        public const string AUTOMATIONID_CLOSEBUTTON = "CloseButton";
        public const string AUTOMATIONID_EXPANDERBUTTON = "ExpanderButton";
        public const string AUTOMATIONID_HEADER = "Header";
        public const string AUTOMATIONID_HEADERBUTTON = "HeaderButton";
        public const string AUTOMATIONID_NEXTBUTTON = "NextButton";
        public const string AUTOMATIONID_PART_GRIDVIEWVIRTUALIZINGPANEL = "PART_GridViewVirtualizingPanel";
        public const string AUTOMATIONID_PART_ITEMSSCROLLVIEWER = "PART_ItemsScrollViewer";
        public const string AUTOMATIONID_PREVIOUSBUTTON = "PreviousButton";
        public const string AUTOMATIONID_ROWPRESENTER = "RowsPresenter";
    }
}
