/*
 * Collects TraceSettings entries in a List with a Version that starts at 1, and adds a lookup by
 * environment name.
 */
using System;
using System.Collections.Generic;

namespace Symeza.ProSystem.Trace
{
    public class TraceSettingsList : List<TraceSettings>
    {
        private int _Version;
        public TraceSettingsList()
        {
             _Version = 1;
        }
        public int Version { get { return _Version; } set { _Version = value; } }
        /// <summary>
        /// Sits beside the predicate-based List.Find and returns the first entry whose
        /// TraceEnvironment equals key exactly (ordinal, case-sensitive), or null when none does.
        /// </summary>
        public TraceSettings Find(string key)
        {
            return base.Find(delegate(TraceSettings item)
                     {
                         return item.TraceEnvironment.Equals(key);
                     }
            );
        }
    }
}
