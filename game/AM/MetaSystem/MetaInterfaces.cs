/*
 * Two interfaces, each requiring only a read-only string MetaID.
 */
namespace AM.MetaSystem
{
    public interface IMetaComponent
    {
        string MetaID { get; }
    }

    public interface IMetaObject
    {
        string MetaID { get; }
    }
}
