using System;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Soltalin.Integration.Agent.CrossCutting.IoC
{
    public static class Extensions
    {
        /// <summary>
        /// False for the failures a process must not swallow; true for every other exception.
        /// </summary>
        public static bool CanHandle(this Exception ex)
        {
            return !(ex is OutOfMemoryException || ex is StackOverflowException || ex is ThreadAbortException || ex is AccessViolationException);
        }

        /// <summary>
        /// The object as JSON, compressed with LZString to UTF-16.
        /// </summary>
        public static string compressDynamicToUTF16(this object value)
        {
            return LZString.compressToUTF16(JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// The UTF-8 size of the text in the largest unit that keeps Length at 1 or more: 3 MB is
        /// Length 3, Size MB, Format "3 MB".
        /// </summary>
        public static (double Length, EnumSize Size, string Format) SizeFile(this string value)
        {
            double length = Encoding.UTF8.GetByteCount(value ?? string.Empty);
            var size = EnumSize.B;
            while (length >= 1024 && size < EnumSize.TB)
            {
                length /= 1024;
                size++;
            }
            return (length, size, $"{length:0.##} {size}");
        }

        /// <summary>
        /// Reads a queue message stored as UTF-8 JSON into TEntity.
        /// </summary>
        public static TEntity ParseMensagemToEntity<TEntity>(this byte[] mensagem)
        {
            return JsonConvert.DeserializeObject<TEntity>(Encoding.UTF8.GetString(mensagem));
        }
    }
}
