/*
 * Stand-in for the capture host's .NET capture library (Capture.DNET2): its result codes and
 * names. The codes that the module also writes out as numbers keep those numbers; the others are
 * distinct negative values of the stand-in's own.
 */
namespace Capture.DNET2
{
    public static class Defines
    {
        public const int CAPRETURN_OK = 0;
        public const int CAPRETURN_ELEM_RESTART = -901;
    }

    public static class ErrorCodes
    {
        public const int CAPTURE_ERROR_NONE = 0;
        public const int CAPTURE_SUCCESSFUL_HANDLED_UPDATE_CONFIG = -521;
        public const int CAPTURE_ERROR_SETVALUE_OUT_OF_RANGE = -313;
        public const int CAPTURE_ERROR_FAILED_SETVALUE = -314;
        public const int CAPTURE_ERROR_SETVALUE_INVALID_VALUE = -315;
        public const int CAPTURE_ERROR_ARGUMENTS = -902;
        public const int CAPTURE_ERROR_UNKNOWN = -903;
        public const int CAPTURE_ERROR_SCRAPE_FAILED_TO_SELECT_ITEM_IN_LIST = -904;
        public const int CAPTURE_ERROR_SCRAPE_FAILED_TO_RETRIEVE_SELECTION_PATTERN = -905;
        public const int ERROR_WPF_CONTROL_COMMANDS_RESOLUTION_FINISHED = -906;
        public const int ERROR_WPF_CONTROL_COMMANDS_INCORRECT_DATE_FORMAT = -907;
        public const int ERROR_WPF_CONTROL_COMMANDS_INCORRECT_DATE_TIME_FORMAT = -908;
    }

    public static class Semantics
    {
        public const string Checked = "Checked";
        public const string Index = "Index";
        public const string NoOp = "NoOp";
        public const string Orientation = "Orientation";
        public const string ScrollIntoView = "ScrollIntoView";
        public const string Select = "Select";
        public const string Selected = "Selected";
        public const string SetValue = "SetValue";
    }

    public static class SharedProperties
    {
        public const string Text = "Text";
    }
}
