/*
 * Parse results for the mount and unmount commands. Each mount row pairs a source item with the
 * target item it was mounted as, and only rows with both elements are kept.
 */
using System;
using System.Collections.Generic;

namespace Zenbevel.CommandLine
{
    internal class MountedDatabaseItem
    {
        public String SourceDatabaseItem { get; set; }
        public String TargetDatabaseItem { get; set; }
    }

    internal class MountDatabaseResult : AcrocmdResult
    {
        public Dictionary<string, AcrocmdResultOption> Options;
        public List<MountedDatabaseItem> MountedItems;
        public AcrocmdError Error;
    }

    internal class UmountDatabaseResult : AcrocmdResult
    {
        public Dictionary<string, AcrocmdResultOption> Options;
        public AcrocmdError Error;
    }
}
