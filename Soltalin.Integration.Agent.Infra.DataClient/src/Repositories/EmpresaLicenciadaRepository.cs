/*
 * Supplies the licensed company code, read from a Btrieve file whose location comes from the
 * Windows registry. The constructor resolves the install directory once. GetCode then serves the
 * code from the shared ConfigEmpresaLicenciada value and reads the file only while that value is
 * still empty, so the disk read repeats until a non-empty code is stored.
 */
using Microsoft.Win32;
using Telvorix.Core.Data.BtrieveClient;
using Telvorix.Core.Data.BtrieveClient.Config;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Client;
using System;
using System.IO;

namespace Soltalin.Integration.Agent.Infra.DataClient.Repositories
{
    public class EmpresaLicenciadaRepository : IEmpresaLicenciadaRepository
    {
        private readonly ILogger _logger;
        private readonly string _belvevikDiretorio;
        private readonly string _caller = "EmpresaLicenciadaRepository";
        /// <summary>
        /// Guards the check-and-load in GetCode; it belongs to this instance, while the value it
        /// protects is reached through the ConfigEmpresaLicenciada type.
        /// </summary>
        private readonly object _obterCodigoColLock = new object();

        public EmpresaLicenciadaRepository(ILogger logger)
        {
            _logger = logger;
            // A registry failure is logged and rethrown, so construction fails; a missing key
            // leaves the directory null instead.
            _belvevikDiretorio = GetBelvevikDiretorio();
        }

        public string GetCode()
        {
            if (string.IsNullOrEmpty(ConfigEmpresaLicenciada.EmpresaLicenciadaCodigoCol))
            {
                lock (_obterCodigoColLock)
                {
                    // Checked again inside the lock so a thread that waited does not repeat the
                    // disk read; if the read returns null, the value stays empty and the next call
                    // tries again.
                    if (string.IsNullOrEmpty(ConfigEmpresaLicenciada.EmpresaLicenciadaCodigoCol))
                    {
                        ConfigEmpresaLicenciada.EmpresaLicenciadaCodigoCol = ObterCodigoColDoDisco();
                    }
                }
            }

            return ConfigEmpresaLicenciada.EmpresaLicenciadaCodigoCol;
        }

        private string ObterCodigoColDoDisco()
        {
            // A null directory makes the path start at \Scop, since string interpolation writes
            // null as empty.
            BtrOptions optBuilder = new BtrOptions()
            {
                Path = $@"{_belvevikDiretorio}\Scop\Belvevik.cnf",
                PathConfig = AppDomain.CurrentDomain.BaseDirectory,
                Template = "PROUSUA.DIR"
            };

            try
            {
                using (ContextManager contextManager = new ContextManager())
                {
                    var builder = BtrManager.Initialize(optBuilder, contextManager, "BTRIEVE_KEY_PLACEHOLDER");
                    using (var allRows = builder.ExecuteReader(@"select CodigoBelvevik from PROUSUA.BTR;"))
                    {
                        if (allRows.Rows.Count > 0)
                        {
                            // Only the first row is used, and its CodigoBelvevik column is cast
                            // directly to string.
                            return (string)allRows.Rows[0]["CodigoBelvevik"];
                        }

                        _logger.Warning(_caller, "Falha ao obter número COL. Arquivo vazio.");
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(_caller, "Falha ao obter número COL.", ex);
                throw;
            }
        }

        private string GetBelvevikDiretorio()
        {
            try
            {
                // Uses the 32-bit registry view, so on 64-bit Windows the lookup goes to the
                // WOW6432Node branch.
                using (var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var registrySubKey = registryKey.OpenSubKey(@"SOFTWARE\Belvevik\DIR_P\", false))
                {
                    if (registrySubKey == null)
                    {
                        return null;
                    }

                    // The UNC value is preferred; when it is absent or empty, the key's default
                    // unnamed value is used, and that may itself be null.
                    string caminho = (string)registrySubKey.GetValue("UNC");
                    if (string.IsNullOrEmpty(caminho))
                        caminho = (string)registrySubKey.GetValue(string.Empty);

                    return caminho;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(GetType().Name, "Falha ao obter DIR_P.", ex);
                throw;
            }
        }
    }
}
