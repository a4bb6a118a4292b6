/*
 * Runs SQL against the integrator's Pervasive database through ADO.NET and maps result rows onto
 * objects by reflection. The connection settings and the provider factory are built from
 * appSettings on first use and then kept in static fields for the rest of the process. Each Get,
 * List and Execute call opens its own connection, runs one command with optional parameters and
 * closes the connection before returning. Get and List first load the whole result into a
 * DataTable; Cast then matches each column to a property of the same name.
 */
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace Soltalin.Integration.Agent.Infra.DataClient
{
    public class DataHelper
    {
        private static string Name = "DataHelper";

        #region Propriedades

        private static ILogger _Logger;

        /// <summary>
        /// Created on first read when none was set; assigning one first replaces the default logger
        /// for all later calls.
        /// </summary>
        public static ILogger Logger
        {
            get
            {
                if (_Logger == null)
                {
                    _Logger = new Logger();
                }

                return _Logger;
            }
            set { _Logger = value; }
        }

        private static DbProviderFactory _DbProviderFactory;
        private static ConnectionStringSettings _connectionStringSettings;

        /// <summary>
        /// Built from the provider name in connectionStringSettings, so the first read also builds
        /// the connection settings if they are not cached yet.
        /// </summary>
        private static DbProviderFactory ProviderFactory
        {
            get
            {
                if (_DbProviderFactory == null)
                    _DbProviderFactory = DbProviderFactories.GetFactory(connectionStringSettings.ProviderName);

                return _DbProviderFactory;
            }
        }

        private static ConnectionStringSettings connectionStringSettings
        {
            get
            {
                if (_connectionStringSettings == null)
                {
                    // Connection String apontando para o Database InternalData (Integração Internet)
                    // Server Name: Informar o Nome do Servidor da Base BELVEVIKINT
                    // Database Name: Informa o Nome do DataBase do Integrador
                    // Application Name: (Define como "Soltalin.Integration.Agent.Client")

                    string connectionString = string.Empty;

                    // A missing key counts as false; a value bool.Parse cannot read, such as
                    // "yes", throws FormatException.
                    if (bool.Parse(ConfigurationManager.AppSettings["UsaProviderPervasive"] ?? "false"))
                    {
                        connectionString = string.Format("Server Name={0};Database Name=BELVEVIKINT;Application Name=Soltalin.Integration.Agent.Client;User ID={1};Password={2};", ObterNomeServidor(), ObterUsuario(), ObterSenha());
                        _connectionStringSettings = new ConnectionStringSettings("IntegrationContext", connectionString, "Pervasive.Data.SqlClient");
                    }
                    else
                    {
                        // ODBC path; the doubled braces in the format string produce the literal
                        // {Pervasive ODBC Client Interface} driver name.
                        connectionString = string.Format(@"Driver={{Pervasive ODBC Client Interface}};ServerName={0};dbq=BELVEVIKINT;UID={1};PWD={2};", ObterNomeServidor(), ObterUsuario(), ObterSenha());
                        _connectionStringSettings = new ConnectionStringSettings("IntegrationContext", connectionString, "System.Data.Odbc");
                    }
                }

                return _connectionStringSettings;
            }
        }

        /// <summary>
        /// Each of the three readers returns the appSettings value, or a fixed default when the key
        /// is absent; an empty value is kept, not replaced.
        /// </summary>
        private static object ObterNomeServidor()
        {
            return ConfigurationManager.AppSettings["NomeServidorBDIntegrador"] ?? "localhost";
        }

        private static object ObterUsuario()
        {
            return ConfigurationManager.AppSettings["UserID"] ?? "Master";
        }

        private static object ObterSenha()
        {
            return ConfigurationManager.AppSettings["Password"] ?? "PASSWORD_PLACEHOLDER";
        }

        #endregion Propriedades

        private static DbConnection CreateDbConnection()
        {
            if (connectionStringSettings == null)
            {
                Logger.Error(Name, new ArgumentNullException("Conexão não encontrada."));
            }

            // The connection is returned unopened; callers open it after attaching the command and
            // parameters.
            DbConnection cnn = ProviderFactory.CreateConnection();
            cnn.ConnectionString = connectionStringSettings.ConnectionString;

            return cnn;
        }

        public static TEntity Cast<TEntity>(DataRow dataRow) where TEntity : new()
        {
            // A null row or a row with no columns yields default(TEntity): null for classes, zero
            // for numeric value types.
            if (dataRow == null || dataRow.ItemArray.Length == 0)
            {
                return default(TEntity);
            }

            var itemType = typeof(TEntity);
            var properties = itemType.GetProperties();

            // A value type with no public properties, such as int, is read from the first column
            // by unboxing, so the column's runtime type must match exactly: a boxed long read as
            // int throws InvalidCastException. A DBNull gives default, e.g. 0.
            if (properties.Count() == 0 && !itemType.IsClass)
            {
                return Convert.IsDBNull(dataRow.ItemArray[0]) ? default(TEntity) : (TEntity)dataRow.ItemArray[0];
            }
            else
            {
                TEntity obj = new TEntity();

                foreach (DataColumn column in dataRow.Table.Columns)
                {
                    // Property lookup by column name is case-sensitive. Columns without a matching
                    // property, and DBNull values, are skipped and leave the property at its
                    // default.
                    PropertyInfo propertyInfo = typeof(TEntity).GetProperty(column.ColumnName);
                    if (propertyInfo != null && !Convert.IsDBNull(dataRow[column.ColumnName]))
                    {
                        Type typeProperty = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;
                        //Trata quando alguma propriedade for um Enum
                        if (typeProperty.IsEnum)
                        {
                            // Enum.ToObject turns the stored integer into the enum type, e.g. 2
                            // becomes the member whose value is 2.
                            propertyInfo.SetValue(obj, Enum.ToObject(typeProperty, dataRow[column.ColumnName]), null);
                        }
                        else
                        {
                            // Nullable properties were reduced to their underlying type above, so
                            // int? converts as int. ChangeType throws when a value does not
                            // convert, e.g. text into an int property, and nothing here catches
                            // it.
                            propertyInfo.SetValue(obj, Convert.ChangeType(dataRow[column.ColumnName], typeProperty), null);
                        }
                    }
                }
                return obj;
            }
        }

        public static TEntity Get<TEntity>(string query) where TEntity : new()
        {
            return Get<TEntity>(query, null);
        }

        public static TEntity Get<TEntity>(string query, params DbParameter[] parameter) where TEntity : new()
        {
            // Only the first row is mapped; with no rows FirstOrDefault gives null, and Cast
            // returns default.
            return Cast<TEntity>(Get(query, parameter).Select().FirstOrDefault());
        }

        private static DataTable Get(string query, params DbParameter[] parameters)
        {
            DataTable schemaTable = new DataTable();
            using (DbConnection cnn = CreateDbConnection())
            {
                try
                {
                    using (DbCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = query;

                        if (parameters != null && parameters.Any())
                            cmd.Parameters.AddRange(parameters);

                        // The connection is opened only after the parameters are attached, and it
                        // is closed in finally even when the reader throws.
                        cnn.Open();

                        using (DbDataReader dr = cmd.ExecuteReader())
                        {
                            // DataTable.Load reads every row before the connection closes, so the
                            // table stays usable afterwards.
                            schemaTable.Load(dr);
                        }
                    }
                }
                finally
                {
                    if (cnn != null && cnn.State == ConnectionState.Open)
                        cnn.Close();
                }
            }
            return schemaTable;
        }

        public static IEnumerable<TEntity> List<TEntity>(string query, params DbParameter[] parameter) where TEntity : new()
        {
            // Get runs at once when this is called; the row-to-entity mapping runs lazily each
            // time the result is enumerated.
            return (from DataRow row in Get(query, parameter).Rows select Cast<TEntity>(row));
        }

        public static IEnumerable<TEntity> List<TEntity>(string query) where TEntity : new()
        {
            return List<TEntity>(query, null);
        }

        public static DbParameter CreateParameter()
        {
            return ProviderFactory.CreateParameter();
        }

        public static DbParameter CreateParameter(string parameterName, object value)
        {
            DbParameter param = CreateParameter();
            param.ParameterName = parameterName;
            // A null value becomes DBNull.Value so the provider sends a database NULL.
            param.Value = value ?? DBNull.Value;

            return param;
        }

        public static DbParameter CreateParameter(string parameterName, object value, DbType type)
        {
            DbParameter param = CreateParameter(parameterName, value);
            // Set after the value, so the explicit type replaces any type the provider inferred
            // from it.
            param.DbType = type;

            return param;
        }

        public static int Execute(string query)
        {
            return Execute(query, null);
        }

        public static int Execute(string query, params DbParameter[] parameters)
        {
            using (DbConnection cnn = CreateDbConnection())
            {
                try
                {
                    using (DbCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = query;

                        if (parameters != null && parameters.Any())
                            cmd.Parameters.AddRange(parameters);

                        cnn.Open();

                        // Returns the affected-row count reported by the provider, which is -1 for
                        // statements that report none.
                        return cmd.ExecuteNonQuery();
                    }
                }
                finally
                {
                    if (cnn != null && cnn.State == ConnectionState.Open)
                        cnn.Close();
                }
            }
        }
    }
}
