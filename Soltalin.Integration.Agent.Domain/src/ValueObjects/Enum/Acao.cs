/*
 * Byte action codes where 1 to 3 are GAP insert, update and delete, and 4 to 7 are V7 insert,
 * update, delete and command; 0 has no name.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects.Enum
{
    public enum Acao : byte
    {
        GAP_Inclusao = 1,
        GAP_Update = 2,
        GAP_Exclusao = 3,
        V7_Inclusao = 4,
        V7_Update = 5,
        V7_Exclusao = 6,
        V7_Comando = 7
    }
}
