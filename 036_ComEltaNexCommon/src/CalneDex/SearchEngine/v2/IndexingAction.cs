/*
 * Enumerates four indexing outcomes: indexing, delete, destroy and failed add.
 */
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.DocumentService;

namespace Com.EltaNex.Common.CalneDex.SearchEngine.v2
{
    enum IndexingAction
    {
        Indexing,
        Delete,
        Destroy,
        AddFailed
    }
}
