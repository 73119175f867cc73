/*
 * Extent a message covers, held in Message.Scope: full, subset or fine grained.
 */
namespace TORBETOR.CNext.Agent.Domain
{
    public enum Scope
    {
        Full,
        Subset,
        FineGrained
    }
}
