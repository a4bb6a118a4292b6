/*
 * Lists byte-size units in ascending order, with implicit values from B = 0 to TB = 4.
 */
#region


#endregion

namespace Soltalin.Integration.Agent.CrossCutting.IoC
{
    public enum EnumSize
    {
        B,
        KB,
        MB,
        GB,
        TB
    }
}
