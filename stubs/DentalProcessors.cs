// A plain stand-in for the dental CAD engine (DentalProcessors): not the engine itself. Its
// processors do no processing.
namespace DentalProcessors
{
    /// <summary>
    /// Writes the dental data of a project for inspection.
    /// </summary>
    public class DumpDentalDataProcessor
    {
    }

    /// <summary>
    /// Nests parts for production.
    /// </summary>
    public class NestingProcessor
    {
    }

    public static class DentalProcessorDLL
    {
        /// <summary>
        /// The stand-in has no drill guide construction.
        /// </summary>
        public static bool DrillGuideSupported
        {
            get { return false; }
        }
    }
}
