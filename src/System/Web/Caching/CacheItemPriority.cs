namespace System.Web.Caching
{
    /// <summary>
    /// Specifies the relative priority of cached items.
    /// </summary>
    public enum CacheItemPriority
    {
        /// <summary>
        /// The cache item priority that has the same value as <see cref="Normal"/>.
        /// </summary>
        Default = Normal,
        /// <summary>
        /// A cache item with a low relative priority. Such a cache item is more likely to
        /// be removed from the cache than an item with normal priority.
        /// </summary>
        Low = 1,
        /// <summary>
        /// A cache item with a relative priority that is below <see cref="Normal"/> but is above <see cref="Low"/>.
        /// Such a cache item is more likely to be removed from the cache than an item with
        /// normal priority but is less likely to be removed than an item with low priority.
        /// </summary>
        BelowNormal,
        /// <summary>
        /// A cache item with a normal relative priority.
        /// </summary>
        Normal,
        /// <summary>
        /// A cache item with a relative priority that is above <see cref="Normal"/> but is below <see cref="High"/>.
        /// Such a cache item is less likely to be removed from the cache than an item with normal
        /// priority but is more likely to be removed than an item with high priority.
        /// </summary>
        AboveNormal,
        /// <summary>
        /// A cache item with a high relative priority. Such a cache item is less likely to be removed
        /// from the cache that an item with normal priority.
        /// </summary>
        High,
        /// <summary>
        /// A cache item with a relative priority of not removable.
        /// </summary>
        NotRemovable
    }
}
