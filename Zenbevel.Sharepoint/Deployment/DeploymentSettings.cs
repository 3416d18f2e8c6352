using System.Net;

namespace Zenbevel.Sharepoint.Deployment
{
  /// <summary>
  /// These settings are common to export and import; export-only options are kept in
  /// ExportSettings.
  /// </summary>
  public class DeploymentSettings
  {
    /// <summary>
    /// Gets or sets the base file name for export or import (the file contains SP objects data).
    /// </summary>
    /// <value>
    /// File name, not the whole path (use FileLocation for path). The value is string.
    /// </value>
    public string BaseFileName { get; set; }

    /// <summary>
    /// Determines wheather print message to command line along with log creation.
    /// </summary>
    public bool CommandLineVerbose { get; set; }

    /// <summary>
    /// Gets or sets a value that indicates whether file compresses while import or export.
    /// </summary>
    /// <value>
    ///   <b>true</b> if file compresses; otherwise, <b>false</b>.
    /// </value>
    public bool FileCompression { get; set; }

    /// <summary>
    /// Gets or sets the location (path) for stored files (data files, logs).
    /// </summary>
    /// <value>
    /// Location of files. The value is string.
    /// </value>
    public string FileLocation { get; set; }

    /// <summary>
    /// Gets or sets the credentials for accessing the data file and log file, 
    /// if the <see cref="FileLocation"/> is a Universal Naming Convention path.
    /// </summary>
    /// <value>
    /// Login credentials. The value is <see cref="System.Net.NetworkCredential"/>.
    /// </value>
    public NetworkCredential FileLocationCredentials { get; set; }

    /// <summary>
    /// Determines whether to stop the export or import action when the Deployment Tool encounters a nonfatal error.
    /// </summary>
    /// <value>
    ///   <c>true</c> if export or import process must be canceled; otherwise, <c>false</c>.
    /// </value>
    public bool HaltOnNonfatalError { get; set; }

    /// <summary>
    /// Determines whether to stop the export or import action when the Deployment Tool encounters a warning.
    /// </summary>
    /// <value>
    ///   <c>true</c> if export or import action must be canceled; otherwise, <c>false</c>.
    /// </value>
    public bool HaltOnWarning { get; set; }

    /// <summary>
    /// Gets or sets the include security settings for accounts.
    /// </summary>
    /// <value>
    /// Security settings.
    /// </value>
    public IncludeSecurity IncludeSecurity { get; set; }

    /// <summary>
    /// Gets or sets the location and name for the log file for this export or import operation.
    /// </summary>
    /// <value>
    /// Full path of the log file.
    /// </value>
    public string LogFilePath { get; set; }

    /// <summary>
    /// Gets or sets the root SharePoint object the be deployed.
    /// </summary>
    /// <value>
    /// SharePoint object. The value is <see cref="FarmItem"/>.
    /// </value>
    public FarmItem RootObject { get; set; }
  }
}
