/*
 * Holds a static lookup table of Torralor codes with their event codes, E or R event types and
 * names, plus two record types: EventInfo for each table row and DevInfo for one reporting account
 * with the time of its last frame. Init builds the table and must run before EventCodeList is
 * read, since the property stays null until then. The table is a plain list, so any lookup is a
 * linear scan and a match by EventCode can return several rows.
 */
using System;
using System.Collections.Generic;

namespace RalteTec
{
    public class CID5
    {
        /// <summary>
        /// Several TorralorCode values share one EventCode, for example 1400, 140A and 340A all
        /// carry 407, so a lookup by EventCode is not unique.
        /// </summary>
        public static List<EventInfo> EventCodeList { get; set; }
        /// <summary>
        /// Each call replaces the whole list with a new instance, so references taken from an
        /// earlier call keep pointing at the old list and do not see the new one.
        /// </summary>
        public static void Init()
        {
            // Every entry sets only EventType, TorralorCode, EventCode and TorralorName;
            // ClassCode, EventName and Describe stay at their defaults. The type letter does not
            // follow the code's first digit uniformly: 1355 is R while 3355 is E, and event code
            // 350 appears for three codes (3355, 1355, 3350).
            EventCodeList = new List<EventInfo>() { 
            new EventInfo() { EventType="E", TorralorCode="1400", EventCode="407", TorralorName="Disarm"},
            new EventInfo() { EventType="E", TorralorCode="140A", EventCode="407", TorralorName="Disarm"},
            new EventInfo() { EventType="E", TorralorCode="340A", EventCode="407", TorralorName="Disarm"},
            new EventInfo() { EventType="E", TorralorCode="3355", EventCode="350", TorralorName="Offline"},
            new EventInfo() { EventType="R", TorralorCode="1355", EventCode="350", TorralorName="Online"},
            new EventInfo() { EventType="R", TorralorCode="1370", EventCode="370", TorralorName="Door  Open"},
            new EventInfo() { EventType="R", TorralorCode="1441", EventCode="441", TorralorName="Disarm"},
            new EventInfo() { EventType="R", TorralorCode="3100", EventCode="100", TorralorName="Medical restore"},
            new EventInfo() { EventType="R", TorralorCode="3110", EventCode="110", TorralorName="Fire restore"},
            new EventInfo() { EventType="R", TorralorCode="3122", EventCode="122", TorralorName="Silent restore"},
            new EventInfo() { EventType="R", TorralorCode="3123", EventCode="123", TorralorName="Audible restore"},
            new EventInfo() { EventType="R", TorralorCode="3130", EventCode="130", TorralorName="Burglary restore"},
            new EventInfo() { EventType="R", TorralorCode="3131", EventCode="131", TorralorName="Perimeter restore"},
            new EventInfo() { EventType="R", TorralorCode="3132", EventCode="132", TorralorName="Delay restore"},
            new EventInfo() { EventType="R", TorralorCode="3135", EventCode="135", TorralorName="Day/night restore"},
            new EventInfo() { EventType="R", TorralorCode="3151", EventCode="151", TorralorName="Gas restore"},
            new EventInfo() { EventType="R", TorralorCode="3301", EventCode="301", TorralorName="AC Loss restore"},
            new EventInfo() { EventType="R", TorralorCode="3302", EventCode="302", TorralorName="Power lower restore"},
            new EventInfo() { EventType="R", TorralorCode="3320", EventCode="320", TorralorName="Relay fault restore"},
            new EventInfo() { EventType="R", TorralorCode="3330", EventCode="330", TorralorName="Keypad restore"},
            new EventInfo() { EventType="R", TorralorCode="3333", EventCode="333", TorralorName="Module restore"},
            new EventInfo() { EventType="R", TorralorCode="3341", EventCode="341", TorralorName="Keypad tamper restore"},
            new EventInfo() { EventType="R", TorralorCode="3350", EventCode="350", TorralorName="Communication trouble restore"},
            new EventInfo() { EventType="R", TorralorCode="3351", EventCode="351", TorralorName="Telephone fault restore"},
            new EventInfo() { EventType="R", TorralorCode="3354", EventCode="354", TorralorName="Failure to communicate restore"},
            new EventInfo() { EventType="R", TorralorCode="3401", EventCode="401", TorralorName="Away arm"},
            new EventInfo() { EventType="R", TorralorCode="3403", EventCode="403", TorralorName="Automatic arm"},
            new EventInfo() { EventType="R", TorralorCode="3407", EventCode="407", TorralorName="Remote arm"},
            new EventInfo() { EventType="R", TorralorCode="3441", EventCode="441", TorralorName="Home arm"}


            };



        }

    }
    /// <summary>
    /// One row of the lookup table; Init fills only some properties, so callers should expect
    /// EventName and Describe to be null.
    /// </summary>
    public class EventInfo
    {
        public ClassCode ClassCode { get; set; }
        public string EventCode { get; set; }
        public string EventName { get; set; }

        public string TorralorCode { get; set; }
        public string TorralorName { get; set; }
        public string Describe { get; set; }
        public string EventType { get; set; }
    }
    /// <summary>
    /// Per-account state kept in Define.DevInfos by Events.ProtocolConver: a record is added the
    /// first time an account is seen, and Heartbeat is overwritten with DateTime.Now on each later
    /// frame.
    /// </summary>
    public class DevInfo
    {
        public string Account { get; set; }
        public DateTime  Heartbeat { get; set; }
    }
}
