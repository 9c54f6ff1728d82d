/*
 * Builds the formal publication-request letter shown to the user as an HTML string, and supplies
 * static helpers for filtering and matching strings and characters. TerminosHTML reads every
 * variable value from static members of Entidades.clsGlobalPublicacion at the moment a method is
 * called. Those members must therefore be filled before the HTML is requested, and a later call
 * picks up whatever they hold then. Both public builders format dates through the private
 * obtieneFechaLarga, which uses the current culture to parse and spell them out. ToolKit keeps no
 * state beyond two public static arrays, and its methods build on isCharacterAccept and
 * containsNullValues.
 */
using System.Windows.Forms;
using System;
using System.Linq;
using System.Text;

namespace ValidacionPagos
{
    /// <summary>
    /// Produces two variants of the same letter that differ in which request paragraph is visible:
    /// one for tenders and notices (licitaciones-avisos) and one for vacancy calls (vacantes). Both
    /// paragraphs are always emitted, and the unused one carries the hidden class so the linked
    /// stylesheet can keep it out of view. The wording is duplicated in the two methods rather than
    /// shared, so a change to the letter text has to be made in both.
    /// </summary>
    public class TerminosHTML
    {

        /// <summary>
        /// Obtenemos HTML para mostrar para Licitaciones y Aviso
        /// </summary>
        /// <returns>HTML cargado con los datos de la publicación</returns>
        public String obtieneHTMLlicitaciones()
        {
            // Values from clsGlobalPublicacion are inserted into the markup verbatim, without
            // encoding. The stylesheet link is built from Application.StartupPath, so the Styles
            // folder must sit beside the executable for classes such as pull-left, pull-right and
            // hidden to apply. In this variant the vacantes paragraph is hidden and its name and
            // reference spans stay empty. The licitaciones-avisos paragraph carries the document
            // name, the reference, the payment date, the amount with a "$" prefix, the payment key
            // and the operation number. fechaPublicacion is inserted as stored, while
            // fechaPresentacion goes through obtieneFechaLarga.
            String html = "<html>" +
                        "<head>" +
                            "<link rel='stylesheet' type='text/css' href='" + Application.StartupPath + "/Styles/boostrap.min.css' />" +
                        "</head>" +
                         "<div class=\"tab-pane text-justify\"role=\"tabpanel\" id=\"step3\" style=\"width: 650px;margin: 20px;\">" +
                            "<input type=\"hidden\" id=\"folio\"/>" +
                            "<h3>T&eacute;rminos</h3>" +
                            "<p class=\"txt-traduct\">Para poder concluir su tr&aacute;mite deber&aacute; leer y aceptar los t&eacute;rminos que a continuaci&oacute;n se presentan.</p>" +
                            "<hr>" +
                            "<div>" +
                                "  <div class=\"pull-right text-justify\" style=\"width: 380px;\">" +
                                    "    <span class=\"txt-traduct\">" +
                                        "      N&uacute;mero de solicitud:" +
                                    "</span>" +
                                    "   &nbsp; " +
                                    "<span style=\"font-weight:bold\">" + Entidades.clsGlobalPublicacion.folio + "</span><br>" +
                                    "<span class=\"txt-traduct\">" +
                                        "  Asunto: Solicitud de publicaci&oacute;n de documentos en el Diario Oficial de laFederaci&oacute;n por medios electr&oacute;nicos, utilizando la Firma Electr&oacute;nica Avanzada \"FIEL\" RFTS SGOB-01-001" +
                                    "</span>" +
                                    "<br>" +
                                    "<span class=\"txt-traduct\">" +
                                        "   Ciudad de M&eacute;xico a " + obtieneFechaLarga(DateTime.Today.ToString()) + ". " +
                                    "</span>" +
                                " </div>" +
                                "                <div style=\"width: 100%; margin:20px;\" class=\"pull-left\"></div>" +
                                "             <div class=\"pull-left text-justify\" style=\"width: 380px;\">" +
                                    "               C. DIRECTOR GENERAL ADJUNTO DEL" +
                                    "             DIARIO OFICIAL DE LA FEDERACI&Oacute;N" +
                                    "           SECRETARIA DE GOBERNACI&Oacute;N" +
                                    "<br>         P R E S E N T E<br>" +
                                "   </div>" +
                                " <div style=\"width: 100%; margin:20px;\" class=\"pull-left text-justify\"></div>" +
                                "                   <div class=\"pull-left\">" +
                                    "                     <br>" +
                    "\t\t\t\t\t<p id=\"vacantes\" class=\"hidden\">" +
                    "\t\t\t\t\t<span class=\"txt-traduct\">" +
                                        "                      Por este medio me permito solicitar" +
                                    "                    a usted la publicaci&oacute;n en la secci&oacute;n" +
                                  "                  de Convocatorias para Concursos de" +
                                "\t\t\t\tPlazas Vacantes del Servicio Profesional de" +
                                "\t\t\t\tCarrera en la Administraci&oacute;n P&uacute;blica" +
                                "\t\t\t\tFedera del Diario Oficial de la Federaci&oacute;n" +
                                "\t\t\t\tel documento" +
                                "           </span>" +
                            "\t\t\t&nbsp;" +
                            "           <span class=\"documentName\"></span>" +
                            "          &nbsp;" +
                             "         <span class=\"txt-traduct\">" +
                            "           , con referencia" +
                            "      </span>" +
                            "     &nbsp;" +
                            "    <span class=\"documentReference\"></span>" +
                             "   .\t\t\t</p>" +
                                   "           <p id=\"licitaciones-avisos\">" +
                                   "              <span class=\"txt-traduct\">" +
                                        "                 Por este medio me permito solicitar" +
                                    "               a usted la publicaci&oacute;n en la secci&oacute;n" +
                                  "              de Convocatorias para Concursos de" +
                                "             Adquisiciones, Arrendamientos, Obras" +
                                   "                y Servicios del Sector P&uacute;blico del" +
                                  "               Diario Oficial de la Federaci&oacute;n el" +
                                 "              documento" +
                    "         </span>" +
                    "&nbsp;" +
                    "<span class=\"documentName\" style=\"font-weight:bold\"> " + Entidades.clsGlobalPublicacion.nombreLicitacion + "</span>" +
                    "&nbsp;" +
                    "<span class=\"txt-traduct\">" +
                    ", con referencia" +
                   "</span>" +
                    "&nbsp;" +
                    "<span class=\"documentReference\" style=\"font-weight:bold\"> " + Entidades.clsGlobalPublicacion.referencia + "</span>" +
                    "&nbsp;" +
                    "<span class=\"txt-traduct\">" +
                    "cuyos derechos de publicaci&oacute;n" +
                   "fueron pagados el d&iacute;a" +
                   "</span>" +
                   "&nbsp;" +
                   "<span id=\"paymentDate\"><b class=\"txt-traduct\"> " + obtieneFechaLarga(Entidades.clsGlobalPublicacion.fechaPresentacion) + "</b></span>" +
                   "&nbsp;" +
                   "<span class=\"txt-traduct\">por la cantidad de</span>" +
                   "&nbsp;" +
                   "<span id=\"amount\"style=\"font-weight:bold\">" +
                   " $" + Entidades.clsGlobalPublicacion.montoEfectivamentePagado + "</span>" +
                    "<span class=\"txt-traduct\">" +
                    " con la llave de pago" +
                   "</span>" +
                   "&nbsp;" +
                   "<span id=\"paymentKey\"style=\"font-weight:bold\"> " + Entidades.clsGlobalPublicacion.llavePago + "</span>" +
                    "<span class=\"txt-traduct\">" +
                    " y n&uacute;mero de operaci&oacute;n" +
                   "</span>" +
                   "&nbsp;" +
                   "<span id=\"operationNumber\"style=\"font-weight:bold\"> " + Entidades.clsGlobalPublicacion.noOperacion + "</span>" +
                   "." +
                   "</p>" +
                    "<p>" +
                   "<span class=\"txt-traduct\">" +
                   "Asimismo, me permito solicitar a" +
                   "usted que la publicaci&oacute;n del" +
                   "documento detallado en el p&aacute;rrafo" +
                   "anterior se realice el d&iacute;a" +
                   "</span>" +
                   "<span class=\"publicationDay\"><b class=\"txt-traduct\"> " + Entidades.clsGlobalPublicacion.fechaPublicacion + "</b></span>" +
                   "</p>" +
                    "<p class=\"txt-traduct\">" +
                    "Lo anterior con fundamento en los art&iacute;culos 3o. de la Ley del Diario Oficial de la Federaci&oacute;n y Gacetas Gubernamentales; 19-B de la Ley Federal de Derechos; y 14, 15 y 69-C, p&aacute;rrafos 2o., 3o. y 4o. de la Ley Federal de Procedimiento Administrativo." +
                   "</p>" +
                     "<p class=\"txt-traduct\">" +
                   "En espera de verme favorecido con la atenci&oacute;n a mi solicitud, le reitero las seguridades de mi consideraci&oacute;n distinguida." +
                   "</p>" +
                   "<div style=\"width: 100%; margin:20px;\"class=\"pull-left text-justify\">" +
                   "</div>" +
                    "<p>" +
                   "<span class=\"txt-traduct\">" +
                   "A T E N T A M E N T E" +
                   "</span>" +
                   "<br>" +
                   "<span class=\"txt-traduct\" id=\"nombre\" style=\"font-weight:bold\">" + Entidades.clsGlobalPublicacion.nombrePublicador + "</span>" +
                   "<br>" +
                   "<span class=\"txt-traduct\" id=\"cargo\"style=\"font-weight:bold\">" + Entidades.clsGlobalPublicacion.cargoPublicador + "</span>" +
                   "<br>" +
                   "<span class=\"txt-traduct\" id=\"dependencia\"style=\"font-weight:bold\">" + Entidades.clsGlobalPublicacion.areaPublicador + "</span>" +
                   "<br>" +
                   "</p>" +
               "</div>" +
           "</div>" +
           "</div>" +
       "</html>";

            // The string is rebuilt on every call and nothing is cached, so each result reflects
            // the current clsGlobalPublicacion values and today's date.
            return html;
        }

        /// <summary>
        /// Turns a date string into a long, capitalized date for the letter body.
        /// Convert.ToDateTime parses the string and ToLongDateString formats the result, and both
        /// follow the current thread culture. The Spanish month names below therefore appear, and
        /// get capitalized, only when that culture is Spanish. A string the culture cannot parse
        /// makes Convert.ToDateTime throw FormatException, which propagates out of whichever HTML
        /// builder called this method.
        /// </summary>
        private String obtieneFechaLarga(String fecha)
        {
            // The method is called with DateTime.Today.ToString() for the place-and-date line and
            // with fechaPresentacion for the payment date. For today's date, formatting and
            // parsing use the same culture, so the value parses back to today.
            DateTime fechaCalendario = Convert.ToDateTime(fecha);
            String palabraFecha = fechaCalendario.ToLongDateString();

            // Removes commas and capitalizes each lowercase month name. Under a Spanish culture, a
            // long date of the form "weekday, day de month de year" becomes "weekday day de Month
            // de year". The replacements are case-sensitive, so text already capitalized or in
            // another language is left as it is apart from the comma removal.
            palabraFecha = palabraFecha.Replace(",", "").
                                Replace("enero", "Enero").
                                Replace("febrero", "Febrero").
                                Replace("marzo", "Marzo").
                                Replace("abril", "Abril").
                                Replace("mayo", "Mayo").
                                Replace("junio", "Junio").
                                Replace("julio", "Julio").
                                Replace("agosto", "Agosto").
                                Replace("septiembre", "Septiembre").
                                Replace("octubre", "Octubre").
                                Replace("noviembre", "Noviembre").
                                Replace("diciembre", "Diciembre");


            // Uppercases only the first character, which for a Spanish long date is the weekday,
            // giving "Weekday day de Month de year". First() requires a non-empty string, and
            // ToUpper follows the current culture.
            palabraFecha = (palabraFecha.First()).ToString().ToUpper() + palabraFecha.Substring(1);

            return palabraFecha;
        }


        /// <summary>
        /// Obtenemos HTML para mostrar para vacantes
        /// </summary>
        /// <returns>HTML cargado con los datos de la publicación</returns>
        public String obtieneHTMLVacantes()
        {
            // Builds the same letter as obtieneHTMLlicitaciones with visibility swapped. The
            // vacantes paragraph is shown and now carries nombreLicitacion and referencia. The
            // licitaciones-avisos paragraph gets the hidden class but is still filled with the
            // full payment details. In this variant, a lookup by the documentName or
            // documentReference class therefore matches two spans each.
            String html = "<html>" +
                        "<head>" +
                            "<link rel='stylesheet' type='text/css' href='" + Application.StartupPath + "/Styles/boostrap.min.css' />" +
                        "</head>" +
                         "<div class=\"tab-pane text-justify\"role=\"tabpanel\" id=\"step3\" style=\"width: 650px;margin: 20px;\">" +
                            "<input type=\"hidden\" id=\"folio\"/>" +
                            "<h3>T&eacute;rminos</h3>" +
                            "<p class=\"txt-traduct\">Para poder concluir su tr&aacute;mite deber&aacute; leer y aceptar los t&eacute;rminos que a continuaci&oacute;n se presentan.</p>" +
                            "<hr>" +
                            "<div>" +
                                "  <div class=\"pull-right text-justify\" style=\"width: 380px;\">" +
                                    "    <span class=\"txt-traduct\">" +
                                        "      N&uacute;mero de solicitud:" +
                                    "</span>" +
                                    "   &nbsp; " +
                                    "<span style=\"font-weight:bold\">" + Entidades.clsGlobalPublicacion.folio + "</span><br>" +
                                    "<span class=\"txt-traduct\">" +
                                        "  Asunto: Solicitud de publicaci&oacute;n de documentos en el Diario Oficial de laFederaci&oacute;n por medios electr&oacute;nicos, utilizando la Firma Electr&oacute;nica Avanzada \"FIEL\" RFTS SGOB-01-001" +
                                    "</span>" +
                                    "<br>" +
                                    "<span class=\"txt-traduct\">" +
                                        "   Ciudad de M&eacute;xico a " + obtieneFechaLarga(DateTime.Today.ToString()) + ". " +
                                    "</span>" +
                                " </div>" +
                                "                <div style=\"width: 100%; margin:20px;\" class=\"pull-left\"></div>" +
                                "             <div class=\"pull-left text-justify\" style=\"width: 380px;\">" +
                                    "               C. DIRECTOR GENERAL ADJUNTO DEL" +
                                    "             DIARIO OFICIAL DE LA FEDERACI&Oacute;N" +
                                    "           SECRETARIA DE GOBERNACI&Oacute;N" +
                                    "<br>         P R E S E N T E<br>" +
                                "   </div>" +
                                " <div style=\"width: 100%; margin:20px;\" class=\"pull-left text-justify\"></div>" +
                                "                   <div class=\"pull-left\">" +
                                    "                     <br>" +
                    "\t\t\t\t\t<p id=\"vacantes\">" +
                    "\t\t\t\t\t<span class=\"txt-traduct\">" +
                                        "                      Por este medio me permito solicitar" +
                                    "                    a usted la publicaci&oacute;n en la secci&oacute;n" +
                                  "                  de Convocatorias para Concursos de" +
                                "\t\t\t\tPlazas Vacantes del Servicio Profesional de" +
                                "\t\t\t\tCarrera en la Administraci&oacute;n P&uacute;blica" +
                                "\t\t\t\tFedera del Diario Oficial de la Federaci&oacute;n" +
                                "\t\t\t\tel documento" +
                                "           </span>" +
                            "\t\t\t&nbsp;" +
                            "           <span class=\"documentName\" style=\"font-weight:bold\"> " + Entidades.clsGlobalPublicacion.nombreLicitacion + "</span>" +
                            "          &nbsp;" +
                             "         <span class=\"txt-traduct\">" +
                            "           , con referencia" +
                            "      </span>" +
                            "     &nbsp;" +
                            "    <span class=\"documentReference\" style=\"font-weight:bold\"> " + Entidades.clsGlobalPublicacion.referencia + "</span>" +
                             "   .\t\t\t</p>" +
                                   "           <p id=\"licitaciones-avisos\" class=\"hidden\">" +
                                   "              <span class=\"txt-traduct\">" +
                                        "                 Por este medio me permito solicitar" +
                                    "               a usted la publicaci&oacute;n en la secci&oacute;n" +
                                  "              de Convocatorias para Concursos de" +
                                "             Adquisiciones, Arrendamientos, Obras" +
                                   "                y Servicios del Sector P&uacute;blico del" +
                                  "               Diario Oficial de la Federaci&oacute;n el" +
                                 "              documento" +
                    "         </span>" +
                    "&nbsp;" +
                    "<span class=\"documentName\" style=\"font-weight:bold\"> " + Entidades.clsGlobalPublicacion.nombreLicitacion + "</span>" +
                    "&nbsp;" +
                    "<span class=\"txt-traduct\">" +
                    ", con referencia" +
                   "</span>" +
                    "&nbsp;" +
                    "<span class=\"documentReference\" style=\"font-weight:bold\"> " + Entidades.clsGlobalPublicacion.referencia + "</span>" +
                    "&nbsp;" +
                    "<span class=\"txt-traduct\">" +
                    "cuyos derechos de publicaci&oacute;n" +
                   "fueron pagados el d&iacute;a" +
                   "</span>" +
                   "&nbsp;" +
                   "<span id=\"paymentDate\"><b class=\"txt-traduct\"> " + obtieneFechaLarga(Entidades.clsGlobalPublicacion.fechaPresentacion) + "</b></span>" +
                   "&nbsp;" +
                   "<span class=\"txt-traduct\">por la cantidad de</span>" +
                   "&nbsp;" +
                   "<span id=\"amount\"style=\"font-weight:bold\">" +
                   " $" + Entidades.clsGlobalPublicacion.montoEfectivamentePagado + "</span>" +
                    "<span class=\"txt-traduct\">" +
                    " con la llave de pago" +
                   "</span>" +
                   "&nbsp;" +
                   "<span id=\"paymentKey\"style=\"font-weight:bold\"> " + Entidades.clsGlobalPublicacion.llavePago + "</span>" +
                    "<span class=\"txt-traduct\">" +
                    " y n&uacute;mero de operaci&oacute;n" +
                   "</span>" +
                   "&nbsp;" +
                   "<span id=\"operationNumber\"style=\"font-weight:bold\"> " + Entidades.clsGlobalPublicacion.noOperacion + "</span>" +
                   "." +
                   "</p>" +
                    "<p>" +
                   "<span class=\"txt-traduct\">" +
                   "Asimismo, me permito solicitar a" +
                   "usted que la publicaci&oacute;n del" +
                   "documento detallado en el p&aacute;rrafo" +
                   "anterior se realice el d&iacute;a" +
                   "</span>" +
                   "<span class=\"publicationDay\"><b class=\"txt-traduct\"> " + Entidades.clsGlobalPublicacion.fechaPublicacion + "</b></span>" +
                   "</p>" +
                    "<p class=\"txt-traduct\">" +
                    "Lo anterior con fundamento en los art&iacute;culos 3o. de la Ley del Diario Oficial de la Federaci&oacute;n y Gacetas Gubernamentales; 19-B de la Ley Federal de Derechos; y 14, 15 y 69-C, p&aacute;rrafos 2o., 3o. y 4o. de la Ley Federal de Procedimiento Administrativo." +
                   "</p>" +
                     "<p class=\"txt-traduct\">" +
                   "En espera de verme favorecido con la atenci&oacute;n a mi solicitud, le reitero las seguridades de mi consideraci&oacute;n distinguida." +
                   "</p>" +
                   "<div style=\"width: 100%; margin:20px;\"class=\"pull-left text-justify\">" +
                   "</div>" +
                    "<p>" +
                   "<span class=\"txt-traduct\">" +
                   "A T E N T A M E N T E" +
                   "</span>" +
                   "<br>" +
                   "<span class=\"txt-traduct\" id=\"nombre\" style=\"font-weight:bold\">" + Entidades.clsGlobalPublicacion.nombrePublicador + "</span>" +
                   "<br>" +
                   "<span class=\"txt-traduct\" id=\"cargo\"style=\"font-weight:bold\">" + Entidades.clsGlobalPublicacion.cargoPublicador + "</span>" +
                   "<br>" +
                   "<span class=\"txt-traduct\" id=\"dependencia\"style=\"font-weight:bold\">" + Entidades.clsGlobalPublicacion.areaPublicador + "</span>" +
                   "<br>" +
                   "</p>" +
               "</div>" +
           "</div>" +
           "</div>" +
       "</html>";

            return html;
        }
    }

    /// <summary>
    /// Static helpers for character filtering and membership tests. On null or empty input, the
    /// removal helpers return the input unchanged and the is... tests return false, so none of
    /// these methods throws on missing input.
    /// </summary>
    public class ToolKit
    {

        /// <summary>
        /// Pattern strings that isDateFormatAccept accepts, compared by exact, case-sensitive
        /// equality. A candidate must match one whole entry, so "DD/MM/AAAA" or "dd-mm-aaaa" are
        /// rejected.
        /// </summary>
        public static string[] DATE_FORMATS = { "aaaa", "mmaaaa", "aaaamm", "ddmmaaaa", "aammdd", "aaaammdd", "mm/aaaa", "aaaa/mm", "dd/mm/aaaa", "aaaa/mm/dd" };
        /// <summary>
        /// The ten decimal digits, suitable as the allowed set for isStringAccept,
        /// isCharacterAccept or removeStrangeCharacters. Both arrays are public and mutable, so a
        /// change to their contents affects every caller.
        /// </summary>
        public static char[] NUMERIC = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

        /** 
          * Remove the specified character from a given string. 
          * 
         * If the given string is null or empty, the function returns it. 
         * 
         * @param s - The source string 
         * @param c - The character to remove 
         * @return s if s is null or empty.
         * String without the specified character 
        */

        public static string removeSpecifiedCharacters(string s, char c)
        {
            // Null and empty strings skip the work and are returned as given, so a null input
            // stays null.
            if (s != null && s.Length > 0)
            {
                // Splitting on c and joining the pieces drops every occurrence of c: "12-34-5"
                // with '-' splits into "12", "34" and "5" and rebuilds as "12345". Adjacent,
                // leading or trailing occurrences produce empty pieces, which append nothing.
                string[] words = s.Split(c);
                StringBuilder builder = new StringBuilder();

                foreach (string word in words)
                {
                    builder.Append(word);
                }

                return builder.ToString();
            }
            else
            {
                return s;
            }
        }

        /// <summary>
        /// Removes each character of chars in turn by calling the single-character overload once
        /// per element, so every listed character is removed wherever it occurs. A duplicate in
        /// chars repeats a pass that finds nothing. A null or empty chars array leaves s unchanged,
        /// as does a null or empty s.
        /// </summary>
        public static string removeSpecifiedCharacters(string s, char[] chars)
        {
            if (s != null && s.Length > 0 && chars != null && chars.Length > 0)
            {
                for (int i = 0; i < chars.Length; i++)
                {
                    // Each pass works on the result of the previous one, and since removals do not
                    // interact, the order of chars does not change the outcome.
                    s = removeSpecifiedCharacters(s, chars[i]);
                }

                return s;
            }
            else
            {
                return s;
            }
        }

        /// <summary>
        /// Accepts s only when it equals one of the DATE_FORMATS entries exactly, so it checks the
        /// pattern text itself rather than a date written in that pattern. A null s returns false.
        /// </summary>
        public static bool isDateFormatAccept(string s)
        {
            return isStringAccept(s, DATE_FORMATS);
        }

        /// <summary>
        /// Returns true only when s is non-empty and every one of its characters appears in chars.
        /// With NUMERIC, "0715" passes, while "07a5" stops at 'a' and returns false. An empty s
        /// returns false rather than true, and so does a null or empty chars array.
        /// </summary>
        public static bool isStringAccept(string s, char[] chars)
        {
            // Both arguments are checked before the loop, so the loop can index s and pass chars
            // on without further null checks.
            if (s != null && s.Length > 0 && chars != null && chars.Length > 0)
            {
                // Stops at the first character not found in the set. Because isCharacterAccept
                // scans linearly, the worst case is the length of s times the size of chars.
                for (int i = 0; i < s.Length; i++)
                {
                    if (isCharacterAccept(s[i], chars) == false)
                    {
                        return false;
                    }
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Exact-match membership test using string equality, which is ordinal and case-sensitive.
        /// A null s returns false, and an empty s is accepted only if the array holds an empty
        /// string.
        /// </summary>
        public static bool isStringAccept(string s, string[] strings)
        {
            // If the array is null, empty or has any null element, containsNullValues returns true
            // and the method returns false without comparing. This happens even when s equals one
            // of the non-null entries.
            if (s != null && containsNullValues(strings) == false)
            {
                for (int i = 0; i < strings.Length; i++)
                {
                    if (s == strings[i])
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /**
         * Determines if a char is accept.
         * c is accept when is on charArray
         * 
         * @param c - Character to determine if it's accept or not accept
         * @param chars - Characters Array
         * @return true if the character is on character array
         */

        public static bool isCharacterAccept(char c, char[] chars)
        {
            // Linear search of chars for c. A null or empty array accepts nothing, so every
            // character is rejected.
            if (chars != null && chars.Length > 0)
            {
                for (int i = 0; i < chars.Length; i++)
                {
                    if (c == chars[i])
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Treats a null array and a zero-length array the same as one holding a null, returning
        /// true in all three cases, so isStringAccept can reject an unusable pattern list with a
        /// single check. Only a non-empty array with no null elements returns false.
        /// </summary>
        public static bool containsNullValues(string[] strings)
        {
            if (strings == null || strings.Length <= 0)
            {
                return true;
            }

            for (int i = 0; i < strings.Length; i++)
            {
                if (strings[i] == null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the same rule as the string overload to any object array. Because reference-type
        /// arrays are covariant, arrays of other reference types can be passed here, but a string[]
        /// argument binds to the more specific string overload instead.
        /// </summary>
        public static bool containsNullValues(object[] objects)
        {
            if (objects == null || objects.Length <= 0)
            {
                return true;
            }

            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i] == null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps only the characters of s that appear in chars, dropping the rest and preserving
        /// order: "(55) 12-34" with NUMERIC becomes "551234". A null or empty s comes back
        /// unchanged. A non-empty s with a null or empty chars array becomes an empty string,
        /// because isCharacterAccept then rejects every character.
        /// </summary>
        public static string removeStrangeCharacters(string s, char[] chars)
        {
            if (s != null && s.Length > 0)
            {
                StringBuilder builder = new StringBuilder();

                for (int i = 0; i < s.Length; i++)
                {
                    // A character is kept only if it is found in chars, so the filter works as a
                    // list of allowed characters rather than a list of characters to remove.
                    if (isCharacterAccept(s[i], chars) == true)
                    {
                        builder.Append(s[i]);
                    }
                }

                return builder.ToString();
            }
            else
            {
                return s;
            }
        }
    }
}
