namespace ZenroRix
{
    public enum SaveSceneResult
    {
        /// <summary>
        /// Values below zero mean the user declined, zero means saved, and values above zero mean
        /// saving was blocked or failed.
        /// </summary>
        SceneWasNotSavedDueToUserCancel = -2,
        SceneWasNotSavedBecauseUserDoesNotWantToSave = -1,
        SceneWasSaved = 0,
        SceneWasNotSavedDueToError = 1,
        SceneWasNotSavedBecauseCurrentJawOrSceneIsEmpty = 2,
        SceneWasNotSavedBecauseItsNotPossibleInCurrentState = 3,
        CannotSaveDueToDemoOrViewOnlyMode = 4
    }
}
