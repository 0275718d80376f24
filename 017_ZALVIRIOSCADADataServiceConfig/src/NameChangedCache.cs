/*
 * Holds an old and new name pair; instances collect in one shared static list.
 */
using System.Collections.Generic;

public class NameChangedCache
{
    internal static List<NameChangedCache> CacheList { get; set; } = new List<NameChangedCache>();
    public string OldName { get; set; }
    public string NewName { get; set; }
}
