namespace DynamicTypeDescriptor
{
    /// <summary>
    /// possible sort orders
    /// </summary>
    public enum CustomSortOrder
    {
        /// <summary>
        /// no sorting
        /// </summary>
        None = 0,
        /// <summary>
        /// ascending by name
        /// </summary>
        AscendingByName,
        /// <summary>
        /// ascending id
        /// </summary>
        AscendingById,
        /// <summary>
        /// descending by name
        /// </summary>
        DescendingByName,
        /// <summary>
        /// descending id
        /// </summary>
        DescendingById
    }
}
