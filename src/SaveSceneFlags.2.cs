using System;

namespace ZenroRix
{
    /// <summary>
    /// Bit flags combine with bitwise OR; each member holds one distinct bit, and None (zero) means
    /// no option is set.
    /// </summary>
    [Flags]
    public enum SaveSceneFlags
    {
        None = 0x0,
        AlwaysOverwriteWithoutBackup = 0x1,
        AlwaysOverwriteBackupExistingByTimeStamp = 0x2,
        AutoSaveSceneMode = 0x4,
        NeverShowSaveSceneWarningThatPartsMustBeSavedUsingMergedPartsNotification = 0x8
    }
}
