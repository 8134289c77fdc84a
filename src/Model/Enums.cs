/*
 * Shared enumerations for update and install state, dialog icons, buttons and answers, progress
 * kind and outcome, and the tabs; with no explicit values, each starts at zero in declared order.
 */
namespace OfflinePatcher.Model;

public enum UpdateStatus
{
    None,
    HasUpdate,
    LastUpdate,
    UpdateDownloaded
}

public enum InstallStatus
{
    None,
    Installed,
    Downloaded,
    NotDownloaded,
    LastVersion,
    IsMissing
}

public enum IconType
{
    LargeError,
    LargeWarning
}

public enum MessageBoxResult
{
    Yes,
    Cancel,
    Ok
}

public enum MessageBoxButtons
{
    YesCancel,
    Ok
}

public enum ProgressType
{
    Download,
    Install
}

public enum ProgressResult
{
    Completed,
    Cancelled,
    Error
}

public enum Tab
{
    Search,
    Download,
    Install
}
