/*
 * Declares an empty public class that has no members at all.
 */
namespace brirolio.nnSync
{
    public class nnkey
    {
    }
}
