/*
 * Kinds of change a file can undergo: created, changed, deleted or renamed.
 */
namespace SOLNOTEC.Support
{
    public enum SOLNOTECFileChange
    {
        Created,
        Changed,
        Deleted,
        Renamed
    }
}
