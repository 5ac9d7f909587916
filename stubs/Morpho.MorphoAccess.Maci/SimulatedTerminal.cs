// Stand-in for a Morpho VisionPass face terminal: switched on in this process at an address and port,
// it keeps its user database, configuration registry, clock and log in memory, and takes what a person
// does at it (enrol a face, present a face).
using System;
using System.Collections.Generic;

namespace Morpho.MorphoAccess.Maci
{
    public class SimulatedTerminal
    {
        private static readonly Dictionary<string, SimulatedTerminal> switchedOn = new Dictionary<string, SimulatedTerminal>();

        internal List<Record> Users = new List<Record>();
        internal readonly Dictionary<string, string> Registry = new Dictionary<string, string>
        {
            { "ucc.enable_timed_anti_passback", "0" },
            { "auth_param.timed_anti_passback_same_user_timeout", "10" },
            { "bio.face_match_threshold", "5" },
            { "app.display_language", "en" }
        };
        internal readonly List<LogEntry> Log = new List<LogEntry>();

        private SimulatedTerminal(string address, ushort port)
        {
            Address = address;
            Port = port;
        }

        public string Address { get; }
        public ushort Port { get; }
        /// <summary>The clock as last set, in the format it was sent.</summary>
        public string Clock { get; internal set; }
        public TimeHourDisplayFormat ClockFormat { get; internal set; }

        public static SimulatedTerminal SwitchOn(string address, ushort port)
        {
            lock (switchedOn)
            {
                SimulatedTerminal terminal = new SimulatedTerminal(address, port);
                switchedOn[address + ":" + port] = terminal;
                return terminal;
            }
        }

        public void SwitchOff()
        {
            lock (switchedOn)
            {
                switchedOn.Remove(Address + ":" + Port);
            }
        }

        internal static SimulatedTerminal Find(string address, ushort port)
        {
            lock (switchedOn)
            {
                SimulatedTerminal terminal;
                return switchedOn.TryGetValue(address + ":" + port, out terminal) ? terminal : null;
            }
        }

        public string Setting(string key)
        {
            string value;
            return Registry.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// A stored user enrols their face: the record takes the template and the log says so.
        /// </summary>
        public bool EnrolFace(string userId, string template)
        {
            Record user = User(userId);
            if (user == null)
            {
                return false;
            }
            user.SetFaceTemplate(template);
            AddLog(DateTime.Now, "LOG_ACTION_USER_MODIFICATION_COMPLETED", "ACTION_PASS", userId);
            return true;
        }

        /// <summary>
        /// A user presents their face: the control passes when the terminal holds a template for them.
        /// </summary>
        public bool PresentFace(string userId, DateTime at)
        {
            bool known = User(userId)?.GetFaceTemplate() != null;
            if (known)
            {
                AddLog(at, "LOG_ACTION_USER_CONTROL_SUCCESSFUL", "ACTION_PASS", userId);
            }
            else
            {
                AddLog(at, "LOG_ACTION_USER_CONTROL_FAILED", "ACTION_FAIL", "");
            }
            return known;
        }

        internal Record User(string userId)
        {
            return Users.Find(x => x.GetRecordId() == userId);
        }

        internal void AddLog(DateTime at, string action, string status, string userId)
        {
            Log.Add(new LogEntry(EntryType.EVENT_ENTRY, new Dictionary<string, string>
            {
                { "date", at.ToString("yyyyMMddTHHmmss") },
                { "action", action },
                { "status", status },
                { "user_id", userId }
            }));
        }
    }
}
