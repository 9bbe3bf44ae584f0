namespace Braveren.AppFramework
{
    /// <summary>
    /// Receives the report of an outermost GBMess scope: its total time in milliseconds, the
    /// printed rows and the Param given with the callback.
    /// </summary>
    public delegate void GBMessResult(double Time, string Details, object Param);
}
