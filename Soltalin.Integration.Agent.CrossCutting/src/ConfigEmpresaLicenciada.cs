using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Soltalin.Integration.Agent.CrossCutting.IoC
{
    /// <summary>
    /// The licensed company's COL code, and the reading of it from a queue message, whose shape is
    /// root.EmpresaLicenciada in XML or JSON.
    /// </summary>
    public static class ConfigEmpresaLicenciada
    {
        public static string EmpresaLicenciadaCodigoCol { get; set; }

        /// <summary>
        /// The code in one item's message, read as XML or JSON as the two checks say; null when
        /// neither holds.
        /// </summary>
        public static string LocalizarEmpresaLicenciadaCol<T>(T item, Func<T, bool> isXml, Func<T, bool> isJson, Func<T, byte[]> mensagem)
        {
            if (!isXml(item) && !isJson(item))
            {
                return null;
            }
            return Ler(Encoding.UTF8.GetString(mensagem(item)), isXml(item));
        }

        /// <summary>
        /// Fills EmpresaLicenciadaCodigoCol from the first message holding a code, when it is still
        /// empty; an unreadable message is passed over. A message is LZString UTF-16 compressed or plain as the two checks say. Each item
        /// then passes through apply.
        /// </summary>
        public static T[] LocalizarEmpresaLicenciadaCol<T>(this IEnumerable<T> items, Func<T, bool> isCompactado, Func<T, bool> isNormal, Func<T, byte[]> mensagem, Func<T, T> apply)
        {
            var array = items.ToArray();
            foreach (var item in array)
            {
                if (!string.IsNullOrEmpty(EmpresaLicenciadaCodigoCol))
                {
                    break;
                }
                if (!isCompactado(item) && !isNormal(item))
                {
                    continue;
                }
                try
                {
                    var texto = Encoding.UTF8.GetString(mensagem(item));
                    texto = isCompactado(item) ? LZString.decompressFromUTF16(texto) : texto;
                    EmpresaLicenciadaCodigoCol = Ler(texto, texto.TrimStart().StartsWith("<"));
                }
                catch (Exception ex) when (ex.CanHandle())
                {
                    // An unreadable message is still sent; the next one may hold the code.
                }
            }
            return array.Select(apply).ToArray();
        }

        private static string Ler(string texto, bool xml)
        {
            if (xml)
            {
                return XDocument.Parse(texto).Root.DescendantsAndSelf("root").Elements("EmpresaLicenciada").Select(e => e.Value).FirstOrDefault();
            }
            return (string)JObject.Parse(texto)["root"]?["EmpresaLicenciada"];
        }
    }
}
