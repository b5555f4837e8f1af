/*
 * Declares a single operation that loads data into a given database entity.
 */
namespace CS.BusinessLayer
{
    public interface ILazyLoadProvider
    {
        void LoadEntity(DatabaseEntity entity);
    }
}
