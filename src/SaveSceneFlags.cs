using System;
using System.Windows;
using System.Windows.Controls;

namespace ZenroRix
{
    //Flags
    [Flags]
    public enum SaveSceneFlags
    {
        /// <summary>
        /// Each option is its own bit, so several can be combined.
        /// </summary>
        None = 0,
        AlwaysOverwriteWithoutBackup = 1 << 0,
        AlwaysOverwriteBackupExistingByTimeStamp = 1 << 1,
        AutoSaveSceneMode = 1 << 2,
        NeverShowSaveSceneWarningThatPartsMustBeSavedUsingMergedPartsNotification = 1 << 3,
    }
}
