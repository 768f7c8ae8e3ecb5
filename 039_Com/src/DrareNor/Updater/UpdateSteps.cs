/*
 * Names the stages of an update run; None is the default value.
 */
namespace Com.DrareNor.Updater
{
    enum UpdateSteps
    {
        None,
        Download,
        Update,
        StartApplication,
    }
}
