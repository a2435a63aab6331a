namespace WindowsGame1
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// A hash set whose Add is annotated to expect non-null elements.
    /// </summary>
    /// <typeparam name="T">The type of element stored in the set.</typeparam>
    public class NonNullHashSet<T> : HashSet<T>
    {
        /// <summary>
        /// Attempts to add an item to the set.
        /// </summary>
        /// <param name="item">The item to add</param>
        /// <returns>True if the item was added</returns>
        public new bool Add([NotNull] T item) => base.Add(item);
    }
}
