/*
 * Records entities as new, dirty or deleted, then commits or rolls back that set.
 */
namespace EvdaFen.Data
{
    public interface IUnitOfWork
    {
        void MarkDirty(IDataAccessObject entity);
        void MarkNew(IDataAccessObject entity);
        void MarkDeleted(IDataAccessObject entity);
        void Commit();
        void Rollback();
    }
}
