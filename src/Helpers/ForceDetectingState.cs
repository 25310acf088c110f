/*
 * Started, Ended or Error states of a forced detection run.
 */
namespace Elnolin.Plugins.FaceRecognition.Helpers
{
    public enum ForceDetectingState
    {
        Started,
        Ended,
        Error
    }
}
