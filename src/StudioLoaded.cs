namespace Braveren.AppFramework
{
    /// <summary>
    /// Callback that is called when the studio has been loaded.
    /// </summary>
    /// <param name="Message">message passed with the notification</param>
    public delegate void StudioLoaded(string Message);
}
