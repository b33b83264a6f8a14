/*
 * Bit flags for data-point access; All equals 1|2|4 = 7.
 */
namespace LogicModule.ObjectModel.TypeSystem
{
    [System.Flags]
    public enum DataPointAccess
    {
        None = 0,
        Event = 1,
        Read = 2,
        Write = 4,
        All = Event | Read | Write
    }
}
