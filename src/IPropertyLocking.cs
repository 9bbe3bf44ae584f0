namespace Braveren.AppFramework
{
    /// <summary>
    /// What a property's users see of the lock that ties it to its bag's other properties of the
    /// same LockID.
    /// </summary>
    public interface IPropertyLocking
    {
        /// <summary>
        /// While true, the ratios between the members' values are kept.
        /// </summary>
        bool IsLocked { get; set; }
    }
}
