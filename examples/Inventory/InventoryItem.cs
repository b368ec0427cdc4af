using TrackIt.Core.DataAccess;

namespace TrackIt.Examples.Inventory
{
    /// <summary>
    /// A stock item: the example's lockable entity (mapped in InventoryItem.hbm.xml).
    /// </summary>
    public class InventoryItem : LockableLazyPersistentObject
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual int Quantity { get; set; }
    }
}
