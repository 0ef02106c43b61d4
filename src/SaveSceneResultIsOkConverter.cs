namespace ZenroRix
{
    /// <summary>
    /// allow continue due to enum SaveSceneResult
    /// </summary>
    public static class SaveSceneResultIsOkConverter
    {
        /// <summary>
        /// Check for allow continue to next or previous jaw
        /// </summary>
        public static bool AllowContinue(this SaveSceneResult value)
        {
            switch (value)
            {
                case SaveSceneResult.SceneWasNotSavedBecauseUserDoesNotWantToSave:
                case SaveSceneResult.SceneWasSaved:
                case SaveSceneResult.SceneWasNotSavedBecauseCurrentJawOrSceneIsEmpty:
                case SaveSceneResult.CannotSaveDueToDemoOrViewOnlyMode:
                    return true;
                // Any other result, including values added to the enum later, blocks moving on.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Check for allow continue to next or previous jaw
        /// </summary>
        public static bool AllowContinue(this SaveSceneResult? value)
        {
            // A null result counts as permission to continue, so callers that produced no save
            // result never block moving to the next or previous jaw.
            if (!value.HasValue) return true;
            return value.Value.AllowContinue();
        }
    }
}
