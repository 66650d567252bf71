/*
 * Stand-in for the capture host's .NET capture library (Capture.DNET2): the capture configuration
 * that the host hands to a capture behind a handle, an ordered list of control commands, each for
 * one control ID with a name and a value. Commands change in place, so the host's next pass sees
 * what the module left. Only what the module calls, and what the host needs to fill one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Capture.DNET2
{
    public class ControlCommandInfo
    {
        public readonly string ControlID;

        public ControlCommandInfo(string controlID, string name, object value)
        {
            ControlID = controlID;
            Name = name;
            Value = value;
        }

        public string Name { get; internal set; }

        public object Value { get; internal set; }

        public int ParseSetDateArgs(ref DateTime date)
        {
            return Parse(Value, ref date) ? ErrorCodes.CAPTURE_ERROR_NONE : ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_INCORRECT_DATE_FORMAT;
        }

        public int ParseSetDateTimeArgs(ref DateTime dateTime)
        {
            return Parse(Value, ref dateTime) ? ErrorCodes.CAPTURE_ERROR_NONE : ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_INCORRECT_DATE_TIME_FORMAT;
        }

        public int ParseSetTimeArgs(ref DateTime time)
        {
            return Parse(Value, ref time) ? ErrorCodes.CAPTURE_ERROR_NONE : ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_INCORRECT_DATE_TIME_FORMAT;
        }

        /// <summary>
        /// A range is two dates joined by ';'.
        /// </summary>
        public int ParseSetDateRangeArgs(ref DateTime startDate, ref DateTime endDate)
        {
            string[] dates = Convert.ToString(Value, CultureInfo.InvariantCulture)?.Split(';') ?? new string[0];
            bool parsed = dates.Length == 2 && Parse(dates[0], ref startDate) && Parse(dates[1], ref endDate);
            return parsed ? ErrorCodes.CAPTURE_ERROR_NONE : ErrorCodes.ERROR_WPF_CONTROL_COMMANDS_INCORRECT_DATE_FORMAT;
        }

        private static bool Parse(object value, ref DateTime result)
        {
            DateTime parsed;
            if (value != null && DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                result = parsed;
                return true;
            }
            return false;
        }
    }

    public class CaptureConfiguration
    {
        private static readonly Dictionary<IntPtr, CaptureConfiguration> configurations = new Dictionary<IntPtr, CaptureConfiguration>();
        private readonly List<ControlCommandInfo> commands = new List<ControlCommandInfo>();

        public CaptureConfiguration()
        {
            lock (configurations)
            {
                Handle = new IntPtr(configurations.Count + 1);
                configurations[Handle] = this;
            }
        }

        public IntPtr Handle { get; private set; }

        public IList<ControlCommandInfo> Commands
        {
            get { return commands; }
        }

        public void AddControlCommand(string controlID, string name, object value)
        {
            commands.Add(new ControlCommandInfo(controlID, name, value));
        }

        private static IEnumerable<ControlCommandInfo> CommandsOf(IntPtr captureConfigHandle)
        {
            CaptureConfiguration configuration;
            lock (configurations)
            {
                configurations.TryGetValue(captureConfigHandle, out configuration);
            }
            return configuration == null ? Enumerable.Empty<ControlCommandInfo>() : configuration.commands;
        }

        /// <summary>
        /// The commands for one control, in the configuration's order.
        /// </summary>
        public static ArrayList GetControlCommandInfo(string controlID, IntPtr captureConfigHandle)
        {
            return new ArrayList(CommandsOf(captureConfigHandle).Where(command => command.ControlID == controlID).ToList());
        }

        public static int UpdateControlCommand(IntPtr captureConfigHandle, ControlCommandInfo command, string name, object value, string valueType)
        {
            if (!CommandsOf(captureConfigHandle).Contains(command))
            {
                return ErrorCodes.CAPTURE_ERROR_ARGUMENTS;
            }
            command.Name = name;
            command.Value = value;
            return ErrorCodes.CAPTURE_ERROR_NONE;
        }

        public static int SetControlCommandName(IntPtr captureConfigHandle, ControlCommandInfo command, string name)
        {
            return UpdateControlCommand(captureConfigHandle, command, name, command.Value, null);
        }
    }
}
