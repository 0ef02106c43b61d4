/*
 * Declares scene saving options as single-bit flags, so callers can combine several with bitwise
 * OR; None means no option is set.
 */
using System;

namespace ZenroRix
{
    [Flags]
    public enum SaveSceneFlags
    {
        None = 0,
        AlwaysOverwriteWithoutBackup = 1 << 0,
        AlwaysOverwriteBackupExistingByTimeStamp = 1 << 1,
        AutoSaveSceneMode = 1 << 2,
        NeverShowSaveSceneWarningThatPartsMustBeSavedUsingMergedPartsNotification = 1 << 3,
    }
}
