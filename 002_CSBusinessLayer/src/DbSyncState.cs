/*
 * Names five synchronization states with fixed numeric values zero to four.
 */
namespace CS.BusinessLayer
{
    public enum DbSyncState
    {
        New = 0,
        Modified = 1,
        Deleted = 2,
        InSync = 3,
        MergeConflict = 4
    }
}
