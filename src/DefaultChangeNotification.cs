namespace Braveren.AppFramework
{
    /// <summary>
    /// Called by PublicInterface.SetDefault with the interface type whose default changed.
    /// </summary>
    public delegate void DefaultChangeNotification(System.Type type);
}
