/*
 * Conversion helpers that turn incoming field values into the formats written to the XML file.
 * Dates become yyyyMMdd text, the string true becomes 1, and phone numbers are split into area
 * code and number. Numeric codes for education, marital status, race, dependency relation and
 * licence category are remapped, several through enum values. SetCamposEmBranco then runs by
 * reflection over a converted object and marks blank text and minimum-date text with a fixed
 * placeholder. Most helpers return null for null or empty input, so the field stays null.
 */
using Telvorix.PluginAlteracaoCadastral.Enum;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Telvorix.PluginAlteracaoCadastral.Helper
{
    public static class Extensions
    {
        /// <summary>
        /// Nullable overload: no value gives empty text rather than null, unlike the string
        /// overload.
        /// </summary>
        public static string ToGapDate(this DateTime? date)
        {
            if (date.HasValue)
            {
                return ToGapDate(date.Value);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The comparison is case-sensitive, so True or yes give 0. Null and empty text are
        /// returned unchanged.
        /// </summary>
        public static string ToGapBool(this string boolean)
        {
            if (string.IsNullOrEmpty(boolean))
            {
                return boolean;
            }
            return boolean == "true" ? "1" : "0";
        }

        /// <summary>
        /// 9 March 2015 becomes 20150309.
        /// </summary>
        public static string ToGapDate(this DateTime date)
        {
            return date.ToString("yyyyMMdd");
        }

        /// <summary>
        /// Keeps the part before the first T and drops the dashes, so 2015-03-09T10:00:00 becomes
        /// 20150309. Text already in yyyyMMdd form passes through unchanged.
        /// </summary>
        public static string ToGapDate(this string date)
        {
            if (string.IsNullOrEmpty(date))
            {
                return null;
            }
            return date.Split('T').FirstOrDefault().Replace("-", "");
        }

        /// <summary>
        /// Null counts as false, so the result is 1 only for true.
        /// </summary>
        public static int BoolToByte(this bool? boolean)
        {
            return boolean.GetValueOrDefault(false) ? 1 : 0;
        }

        /// <summary>
        /// Resolves the member through the value's own runtime type. The value must match a named
        /// member, because First is taken over the lookup.
        /// </summary>
        public static string GetDescriptionAttributeFrom(this System.Enum enumValue)
        {
            Type type = enumValue.GetType();
            return GetDescriptionAttributeFrom(enumValue, type);
        }

        /// <summary>
        /// Uses the Display description when the member has attributes and one of them is a
        /// DisplayAttribute. Otherwise it falls back to the member name.
        /// </summary>
        public static string GetDescriptionAttributeFrom(this System.Enum enumValue, Type enumType)
        {
            string description = string.Empty;

            MemberInfo memInfo = enumType.GetMember(enumValue.ToString()).First();

            if (memInfo != null && memInfo.CustomAttributes.Any())
            {
                DisplayAttribute display = memInfo.GetCustomAttribute<DisplayAttribute>();
                description = display != null ? display.Description : enumValue.ToString();
            }
            else
            {
                description = enumValue.ToString();
            }

            return description;
        }


        /// <summary>
        /// True for empty text and for text made only of whitespace, but false for null, so
        /// SetCamposEmBranco never replaces null values.
        /// </summary>
        public static bool IsEmptyOrWhiteSpace(this string value)
        {
            return value != null && value.All(char.IsWhiteSpace);
        }
        /// <summary>
        /// Walks the top-level properties by reflection. A non-null value of a generic type, such
        /// as a List, is treated as a collection and each item's properties are checked; other
        /// values are checked directly.
        /// </summary>
        public static T SetCamposEmBranco<T>(T source)
        {
            foreach (PropertyInfo property in source.GetType().GetProperties())
            {                
                var valor = property.GetValue(source);
                if(valor != null && valor.GetType().IsGenericType)
                {
                    foreach (var obj in (valor as System.Collections.IEnumerable))
                    {
                        foreach (var propriedade in obj.GetType().GetProperties())
                        {
                            var valorItem = propriedade.GetValue(obj);
                            // An item property is replaced when its text is empty or whitespace,
                            // or equals 00010101, the yyyyMMdd form of DateTime.MinValue.
                            if(!IsEmptyOrWhiteSpace(valorItem?.ToString()) && valorItem?.ToString() != DateTime.MinValue.ToString("yyyyMMdd"))
                            {
                                continue;
                            }
                            propriedade.SetValue(obj, "Em Branco");

                        }
                    }
                    // Collections themselves are never replaced, only the properties of their
                    // items.
                    continue;
                }
                else if(IsEmptyOrWhiteSpace(valor?.ToString()) || valor?.ToString() == DateTime.MinValue.ToString("yyyyMMdd"))
                {
                    // Same replacement rule as for collection items. The placeholder is set as a
                    // string, so the property must accept a string value.
                    property.SetValue(source, "Em Branco");
                }
            }
            return source;
        }

        /// <summary>
        /// Keeps the part before the first dot. A number over seven characters loses its first
        /// character, and a shorter one is zero-padded to seven; then the series, padded to five,
        /// and the state are appended. For example, 12345, 12 and SP give 0012345.00012-SP.
        /// </summary>
        public static string ToGAPCtps(string ctpsNumero, string ctpsSerie, string ctpsUf)
        {
            if (ctpsNumero == null)
            {
                return null;
            }
            string numeroCtps = ctpsNumero.Split('.').FirstOrDefault();

            if (numeroCtps.Length > 7)
            {
                return numeroCtps.Substring(1, numeroCtps.Length - 1) + "." + ctpsSerie.PadLeft(5, '0') + "-" + ctpsUf;
            }

            return numeroCtps.PadLeft(7, '0') + "." + ctpsSerie.PadLeft(5, '0') + "-" + ctpsUf;
        }

        public static string ToGAPEstrangeiroPortariaNaturalizacao(string estrangeiroPortariaNat)
        {
            if (string.IsNullOrEmpty(estrangeiroPortariaNat))
            {
                return null;
            }

            // Captures leading digits only. With no leading digit the match fails, and its value
            // is empty text, not null.
            return Regex.Match(estrangeiroPortariaNat, @"^\d+").Groups[0].Value;
        }

        /// <summary>
        /// Splits a phone number that carries its area code in front. Empty text gives an empty
        /// number and area code, and null gives null for both. Over nine characters, the first two
        /// become the area code, so 11987654321 gives 11 and 987654321. From eight characters up
        /// the first two are dropped, and shorter input gives null.
        /// </summary>
        public static string ToGAPNumero(string numero, out string ddd)
        {
            ddd = null;
            if (numero == string.Empty)
            {
                ddd = string.Empty;
                return string.Empty;
            }

            if (string.IsNullOrEmpty(numero))
            {
                return null;
            }

            if(numero.Length > 9)
            {
                ddd = numero.Substring(0, 2);
            }

            if (numero.Length >= 8)
            {
                return numero.Substring(2, numero.Length - 2);
            }

            return null;

        }

        /// <summary>
        /// Codes 10, 11 and 12 become 11, 12 and 13. Non-numeric text and other numbers come back
        /// unchanged.
        /// </summary>
        public static string GetGrauInstrucaoGAP(string grauAdmissao)
        {
            if (string.IsNullOrEmpty(grauAdmissao))
            {
                return null;
            }

            int grauInstrucaoESocial = 0;
            if (int.TryParse(grauAdmissao, out grauInstrucaoESocial))
            {
                if (grauInstrucaoESocial > 9)
                {
                    switch (grauInstrucaoESocial)
                    {
                        case 10:
                            return ((int)GrauInstrucao.PosGraduacaoCompleta).ToString("d");
                        case 11:
                            return ((int)GrauInstrucao.MestradoCompleto).ToString("d");
                        case 12:
                            return ((int)GrauInstrucao.DoutoradoCompleto).ToString("d");
                        default:
                            break;
                    }
                }
            }

            return grauAdmissao;
        }

        /// <summary>
        /// Returns the parsed number as text, so 3 to 5 map onto the equal EstadoCivil values and
        /// 02 becomes 2. Non-numeric text becomes 0 because TryParse leaves its output at zero.
        /// </summary>
        public static string GetEstadoCivilGAP(string estadoCivilAdmissao)
        {
            if (string.IsNullOrEmpty(estadoCivilAdmissao))
            {
                return null;
            }

            int estadoCivilESocial = 0;
            if (int.TryParse(estadoCivilAdmissao, out estadoCivilESocial))
            {
                if (estadoCivilESocial > 2)
                {
                    switch (estadoCivilESocial)
                    {
                        case 3:
                            return ((int)EstadoCivil.Divorciado).ToString("d");
                        case 4:
                            return ((int)EstadoCivil.Separado).ToString("d");
                        case 5:
                            return ((int)EstadoCivil.Viuvo).ToString("d");
                        default:
                            break;
                    }
                }
            }

            return estadoCivilESocial.ToString();
        }

        /// <summary>
        /// Codes 1 to 5 keep their values, 6 becomes 0, and any other number is returned as parsed.
        /// Non-numeric text becomes 0.
        /// </summary>
        public static string GetRacaCorGAP(string racaCorAdmissao)
        {
            if (string.IsNullOrEmpty(racaCorAdmissao))
            {
                return null;
            }

            int racaCor = 0;
            if (int.TryParse(racaCorAdmissao, out racaCor))
            {
                switch (racaCor)
                {
                    case 1:
                        return ((int)RacaCor.Branca).ToString("d");
                    case 2:
                        return ((int)RacaCor.Preta).ToString("d");
                    case 3:
                        return ((int)RacaCor.Parda).ToString("d");
                    case 4:
                        return ((int)RacaCor.Amarela).ToString("d");
                    case 5:
                        return ((int)RacaCor.Indigena).ToString("d");
                    case 6:
                        return ((int)RacaCor.NaoInformado).ToString("d");
                    default:
                        break;
                }
            }

            return racaCor.ToString();
        }

        /// <summary>
        /// Maps incoming type codes to RelacaoDependecia: 1 and 2 both go to Conjuge, 4 to
        /// FilhoIncapaz, and 12 and 99 to Outros. Codes such as 5 or 8, and padded forms such as
        /// 03, give null.
        /// </summary>
        public static RelacaoDependecia? GetRelacaoDependenciaGAP(string relacaoDependencia, bool? incapacidadeFisica = false)
        {
            if (string.IsNullOrEmpty(relacaoDependencia))
            {
                return null;
            }

            switch (relacaoDependencia)
            {
                case "1":
                case "2":
                    return RelacaoDependecia.Conjuge;
                case "3":
                    return RelacaoDependecia.Filho;
                case "4":
                    return RelacaoDependecia.FilhoIncapaz;
                case "6":
                    return RelacaoDependecia.EnteadoIncapaz;
                case "7":
                    return RelacaoDependecia.TuteladoCuradoIncapaz;
                case "9":
                    return RelacaoDependecia.Agregado;
                case "10":
                    return RelacaoDependecia.Pai;
                case "11":
                    return RelacaoDependecia.Irmao;
                case "12":
                case "99":
                    return RelacaoDependecia.Outros;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Numbers 1 to 9 select a CNHCategoria in declaration order and return its name, so 7
        /// gives AC. Other numbers give empty text, while null and non-numeric text give null.
        /// </summary>
        public static string GetHabilitacaoCategoriaGAP(string cnhCategoria)
        {
            if (cnhCategoria == null)
            {
                return null;
            }

            int habilitacaoCategoria;
            if (int.TryParse(cnhCategoria, out habilitacaoCategoria))
            {
                switch (habilitacaoCategoria)
                {
                    case 1:
                        return CNHCategoria.A.GetDescriptionAttributeFrom();
                    case 2:
                        return CNHCategoria.B.GetDescriptionAttributeFrom();
                    case 3:
                        return CNHCategoria.C.GetDescriptionAttributeFrom();
                    case 4:
                        return CNHCategoria.D.GetDescriptionAttributeFrom();
                    case 5:
                        return CNHCategoria.E.GetDescriptionAttributeFrom();
                    case 6:
                        return CNHCategoria.AB.GetDescriptionAttributeFrom();
                    case 7:
                        return CNHCategoria.AC.GetDescriptionAttributeFrom();
                    case 8:
                        return CNHCategoria.AD.GetDescriptionAttributeFrom();
                    case 9:
                        return CNHCategoria.AE.GetDescriptionAttributeFrom();
                    default:
                        return string.Empty;
                }
            }
            return null;
        }

    }
}
