/*
 * Defines six prompt kinds with fixed numbers zero to five, from query through result failure.
 */
namespace DriveMaster.Src.MechanicalAnalysis
{
    public enum PromptType
    {
        QUERY = 0,

        CONFIRM = 1,

        WARN = 2,

        UNUSUAL = 3,

        RESULT_CONFIRMATION = 4,

        RESULT_FAILURE = 5
    }
}
