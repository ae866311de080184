/*
 * Marks on which side a change lies: neither, either provider, or both.
 */
namespace Symeza.Sync
{
    internal enum ChangeOnSide
    {
        None,
        Provider1,
        Provider2,
        BothSides,
    }
}
