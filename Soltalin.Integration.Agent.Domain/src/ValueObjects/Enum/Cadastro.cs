/*
 * Numbers each registration kind from 1 to 26 with no gaps. It is the Cadastro argument of
 * IConfiguracoesCodigosRepository.Update, which is distinct from the Cadastros entity in the
 * repository and service contracts.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects.Enum
{
    public enum Cadastro
    {
        Usuario = 1,
        EmpresaContribuinte = 2,
        Departamento = 3,
        Cargo = 4,
        Contador = 5,
        RepresentanteLegal = 6,
        Terceiros = 7,
        GrupoUsuario = 8,
        GrupoEmpresa = 9,
        GestaoTarefas = 10,
        TabelaDeEventos = 11,
        DivisaoDeRH = 12,
        CargosSalarios = 13,
        Funcionarios = 14,
        Sindicato = 15,
        ValeTransporte = 16,
        ValeRefeicao = 17,
        Jornada = 18,
        Horario = 19,
        ESocial = 20,
        Bancos = 21,
        Agencias = 22,
        FuncionarioDependentes = 23,
        Convocacoes = 24,
        EmpresaLicenciada = 25,
        Unico = 26
    }
}
