/*
 * Byte message format codes, where None is 0 and Compactado is 4.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects.Enum
{
    public enum MsgFormatType : byte
    {
        None = 0,
        Xml = 1,
        Json = 2,
        Normal = 3,
        Compactado = 4
    }
}
