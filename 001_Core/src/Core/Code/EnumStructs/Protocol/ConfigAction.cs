/*
 * Five configuration actions; REMOVE is zero and thus the default value.
 */
namespace Protocol
{
    public enum ConfigAction
    {
        REMOVE,
        ADD,
        FIND,
        ADD_OPT,
        CHECK_CREATE
    }
}
