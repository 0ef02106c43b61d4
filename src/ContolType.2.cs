namespace ZenroRix
{
    /// <summary>
    /// Identifies which viewer tool a control is; members take implicit values 0, 1, 2 in
    /// declaration order, so reordering changes them.
    /// </summary>
    public enum ContolType
    {
        ViewClipPlaneSelector,
        Registration3DTool,
        SpaceRuler
    }


}
