/*
 * Declares a single lookup returning an optional unsigned serial number.
 */
namespace TORBETOR.Utility
{
    public interface ITorbetorSerialNumber
    {
        /// <summary>
        /// Null is a possible result.
        /// </summary>
        uint? Get();
    }
}
