/*
 * Three internal states for a text sequence: deleted, inserted or unchanged.
 */
namespace Drarotro.Platform.CoreServices100.Text
{
    internal enum SequenceStatus
    {
        Deleted,
        Inserted,
        NoChange
    }
}
