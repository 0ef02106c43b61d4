/*
 * Names seven control kinds with fixed integer values from zero through six.
 */
namespace ZenroRix
{
    public enum ContolType
    {
        ViewClipPlaneSelector = 0,
        Registration3DTool = 1,
        SpaceRuler = 2,
        AddRemoveMeshProcessorControl = 3,
        DicomViewControl = 4,
        ToothCutView = 5,
        LightBulb = 6
    }
}
