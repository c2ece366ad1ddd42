/*
 * Lists product kinds with explicit numbers, so their integer values stay fixed.
 */
namespace StorageManager
{
    public enum Products
    {
        None = 0,
        Allotments = 1,
        Cemetery = 2,
        Playgrounds = 3,
        AssetManagement = 4,
        Market = 5,
        Epitaph = 6
    }
}
