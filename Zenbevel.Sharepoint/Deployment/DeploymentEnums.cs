/*
 * Defines the numeric option and status codes used to configure and report deployment runs.
 * FarmExport builds its default settings from several of them, and it reports any exception as
 * DeploymentErrorType.FatalError. Every value is explicit, so a member's number stays fixed when
 * members are reordered.
 */
namespace Zenbevel.Sharepoint.Deployment
{
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint;
    using System.Security.Permissions;
    using Zenbevel.Sharepoint.Deployment;
    using Zenbevel.Sharepoint.ContentDatabaseInternal;
    using Microsoft.SharePoint.Deployment;
    using System.Security.Principal;
    using Zenbevel.Native;

    /// <summary>
    /// FatalError is the only negative value, so an ordering comparison on the numbers puts it
    /// below all other kinds.
    /// </summary>
    public enum DeploymentErrorType
    {
        FatalError = -1,
        Error = 0,
        Warning = 1,
        Information = 2,
        SkippedWeb = 3
    }

    public enum DeploymentObjectType
	{
        Site = 0,
        Web = 1,
        Folder = 2,
        List = 3,
        ListItem = 4,
        File = 5,
        Invalid = 99
    }

    /// <summary>
    /// The values are not contiguous: no member has the value 3, so casting 3 to this type gives an
    /// unnamed value.
    /// </summary>
    public enum DeploymentStatus
    {
        Unknown = 0,
        Started = 1,
        InProgress = 2,
        Compressing = 4,
        Uncompressing = 5,
        Completed = 6,
        Canceled = 7
    }

    public enum ExportMethodType
    {
        ExportAll = 0,
        ExportChanges = 1
    }

    public enum IncludeDescendants
    {
        None = 0,
        Content = 1,
        All = 2
    }

    public enum IncludeSecurity
    {
        None = 0,
        WssOnly = 1,
        All = 2
    }

    public enum IncludeVersions
    {
        LastMajor = 0,
        CurrentVersion = 1,
        LastMajorAndMinor = 2,
        All = 3
    }

    /// <summary>
    /// Numbering starts at 1, so default(UpdateVersions) is 0, which matches no member.
    /// </summary>
    public enum UpdateVersions
    {
        Append = 1,
        Overwrite = 2,
        Ignore = 3
    }


    public enum UserInfoDateTimeOption
    {
        None = 0,
        ReplaceUserWithSystemAccount = 1,
        ImportAll = 2
    }
}
