// Stand-in for the payroll's data module (Telvorix.Gap.Essenciais.ProMdGps), reached late-bound by the
// monthly-variables plug-in: its files Vmmaaaa (monthly variables of one competence), Funcionario and
// Evento are JSON files under DirG (V<competence digits>.json, FUNCIONARIO.json, EVENTO.json), one
// object of text fields per record. Records are found by key with Ler(5 = equal); a transaction's
// writes reach the file only when it is finished, and an abort drops them.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Telvorix.Gap.Essenciais
{
    public class ProMdGps
    {
        public ArquivoGps Vmmaaaa { get; } = new ArquivoGps("V{0}", new[] { "EmpresaCodigo", "FuncionarioCodigo", "EventoCodigo", "DivisaoRHCodigo" }, null, new[] { "EmpresaCodigo", "FuncionarioCodigo", "ConvocacaoCodigo", "EventoCodigo" });
        public ArquivoGps Funcionario { get; } = new ArquivoGps("FUNCIONARIO", new[] { "EmpresaCodigo", "FuncionarioCodigo" });
        public ArquivoGps Evento { get; } = new ArquivoGps("EVENTO", new[] { "EventoCodigo" });
    }

    /// <summary>
    /// One payroll file: its records, the current record, whose fields are read and set by name,
    /// and the key being searched.
    /// </summary>
    public class ArquivoGps : DynamicObject
    {
        private const int OperadorIgual = 5;
        private readonly string _nome;
        private readonly string[][] _chaves;
        private string _caminho;
        private List<Dictionary<string, string>> _registros;
        private Dictionary<string, string> _atual = new Dictionary<string, string>();
        private int _posicao = -1;
        private string[] _chave = new string[0];
        private int _chaveNumero;

        public ArquivoGps(string nome, params string[][] chaves)
        {
            _nome = nome;
            _chaves = chaves;
            Complementos = new ComplementosGps(this);
        }

        public ComplementosGps Complementos { get; }
        public long ErroNumero { get; private set; }
        public string ErroDescricao { get; private set; }
        internal bool EmTransacao { get; set; }

        /// <summary>
        /// Opens the file in dirG; a competence's monthly file is created empty when missing.
        /// </summary>
        public bool Abrir(string dirG, string competencia)
        {
            if (string.IsNullOrEmpty(dirG) || !Directory.Exists(dirG))
                return Erro(35, "Pasta de dados não encontrada: " + dirG);
            _caminho = Path.Combine(dirG, string.Format(_nome, new string((competencia ?? string.Empty).Where(char.IsDigit).ToArray())) + ".json");
            if (!File.Exists(_caminho) && !_nome.Contains("{0}"))
                return Erro(12, "Arquivo não encontrado: " + _caminho);
            Recarregar();
            Complementos.ArquivoAberto = true;
            return true;
        }

        public void Fechar()
        {
            _registros = null;
            Complementos.ArquivoAberto = false;
        }

        internal void Recarregar()
        {
            _registros = File.Exists(_caminho) ? JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(File.ReadAllText(_caminho)) : new List<Dictionary<string, string>>();
        }

        internal void Salvar() => File.WriteAllText(_caminho, JsonConvert.SerializeObject(_registros, Formatting.Indented));

        public void AdicionarNovo()
        {
            _atual = new Dictionary<string, string>();
            _posicao = -1;
        }

        public void MontarChave0(params string[] valores) => Montar(0, valores);

        public void MontarChave2(params string[] valores) => Montar(2, valores);

        private void Montar(int numero, string[] valores)
        {
            _chaveNumero = numero;
            _chave = valores;
        }

        private bool Combina(Dictionary<string, string> registro, int numero, string[] valores)
        {
            return _chaves[numero].Select((campo, i) => i >= valores.Length || valores[i] == null || Igual(registro.TryGetValue(campo, out var v) ? v : null, valores[i])).All(c => c);
        }

        /// <summary>
        /// Numeric key values compare as numbers, as the payroll's integer keys do: "1" is "001".
        /// </summary>
        private static bool Igual(string a, string b) => a == b || (long.TryParse(a, out var x) && long.TryParse(b, out var y) && x == y);

        /// <summary>
        /// Reads the first record whose key equals the one built; it becomes the current record.
        /// </summary>
        public bool Ler(int operador)
        {
            if (_registros == null) return Erro(3, "Arquivo não aberto.");
            if (operador != OperadorIgual) return Erro(1, "Operação não suportada: " + operador);
            _posicao = _registros.FindIndex(r => Combina(r, _chaveNumero, _chave));
            if (_posicao < 0) return Erro(4, "Registro não encontrado.");
            _atual = new Dictionary<string, string>(_registros[_posicao]);
            return true;
        }

        /// <summary>
        /// Writes the current record: a new one may not repeat another's key 0.
        /// </summary>
        public bool Gravar()
        {
            if (_registros == null) return Erro(3, "Arquivo não aberto.");
            var chave0 = _chaves[0].Select(c => _atual.TryGetValue(c, out var v) ? v : null).ToArray();
            if (_registros.Where((r, i) => i != _posicao).Any(r => Combina(r, 0, chave0)))
                return Erro(5, "Chave duplicada: " + string.Join("/", chave0));
            if (_posicao < 0)
            {
                _registros.Add(_atual);
                _posicao = _registros.Count - 1;
            }
            else
            {
                _registros[_posicao] = _atual;
            }
            _atual = new Dictionary<string, string>(_atual);
            if (!EmTransacao) Salvar();
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = _atual.TryGetValue(binder.Name, out var valor) ? valor : null;
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            _atual[binder.Name] = value?.ToString();
            return true;
        }

        internal bool Erro(long numero, string descricao)
        {
            ErroNumero = numero;
            ErroDescricao = descricao;
            return false;
        }
    }

    public class ComplementosGps
    {
        private readonly ArquivoGps _arquivo;

        public ComplementosGps(ArquivoGps arquivo)
        {
            _arquivo = arquivo;
        }

        public bool ArquivoAberto { get; internal set; }

        /// <summary>
        /// A transaction belongs to the session, so the file may be opened after it begins.
        /// </summary>
        public bool IniciarTransacao()
        {
            _arquivo.EmTransacao = true;
            return true;
        }

        public bool FinalizarTransacao()
        {
            if (!_arquivo.EmTransacao) return _arquivo.Erro(2, "Nenhuma transação iniciada.");
            if (ArquivoAberto) _arquivo.Salvar();
            _arquivo.EmTransacao = false;
            return true;
        }

        public bool AbortarTransacao()
        {
            if (!_arquivo.EmTransacao) return _arquivo.Erro(2, "Nenhuma transação iniciada.");
            if (ArquivoAberto) _arquivo.Recarregar();
            _arquivo.EmTransacao = false;
            return true;
        }
    }
}
