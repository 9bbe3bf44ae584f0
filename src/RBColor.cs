namespace Braveren.AppFramework
{
    /// <summary>
    /// Node color of a red-black tree.
    /// </summary>
    public enum RBColor : byte
    {
        /// <summary>
        /// The byte backing keeps the per-node color to one byte.
        /// </summary>
        Red = 0,
        Black = 1,
    }
}
