/*
 * Builds the lists of dates a publication request may use and holds two small helpers the forms
 * share. Each schedule method picks a first allowed day from the local clock, with a 15:00 cutoff
 * in several cases. It then asks the weekday helpers for every matching weekday in the two years
 * after that day and concatenates one block per weekday without sorting. The MD5 helper hashes the
 * login password, and the reset method clears the static publication state in
 * clsGlobalPublicacion.
 */
using Entidades;
using RestSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace ValidacionPagos
{
    public class SolicitudPublicacion
    {
        
        /// <summary>
        /// Returns the lowercase hex MD5 digest of the UTF-8 bytes of clave, always 32 characters;
        /// the login form sends it in place of the typed password.
        /// </summary>
        public string encriptaMD5(string clave)
        {
            var strCMPData = new StringBuilder();
            using (var md5Hash = MD5.Create())
            {
                strCMPData.Append(GetMd5Hash(md5Hash, clave));
            }
            return strCMPData.ToString();
        }

        static string GetMd5Hash(MD5 md5Hash, string input)
        {

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // x2 gives two lowercase digits with a leading zero, so byte 10 becomes 0a.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }


        /// <summary>
        /// Each weekday helper steps forward from startDate, which counts itself, to the first day
        /// of its weekday, then adds one date per week while the date is before startDate plus two
        /// years. The bound comes from startDate, not from the first match, so for a Wednesday
        /// start the Monday list begins five days later; the time of day of startDate is kept.
        /// </summary>
        public static List<DateTime> lunesDelAnio(DateTime startDate)
        {
            DateTime dateIncrement = startDate;
            List<DateTime> daysCollection = new List<DateTime>();
            while (dateIncrement.DayOfWeek != DayOfWeek.Monday)
            {
                dateIncrement = dateIncrement.AddDays(1);
            }
            for (DateTime endDate = startDate.AddYears(2); dateIncrement < endDate; dateIncrement = dateIncrement.AddDays(7))
            {
                daysCollection.Add(dateIncrement);
            }
            return daysCollection;
        }
        public static List<DateTime> martesDelAnio(DateTime startDate)
        {
            DateTime dateIncrement = startDate;
            List<DateTime> daysCollection = new List<DateTime>();
            while (dateIncrement.DayOfWeek != DayOfWeek.Tuesday)
            {
                dateIncrement = dateIncrement.AddDays(1);
            }
            for (DateTime endDate = startDate.AddYears(2); dateIncrement < endDate; dateIncrement = dateIncrement.AddDays(7))
            {
                daysCollection.Add(dateIncrement);
            }
            return daysCollection;
        }
        public static List<DateTime> miercolesDelAnio(DateTime startDate)
        {
      
            DateTime dateIncrement = startDate;
            List<DateTime> daysCollection = new List<DateTime>();
            while (dateIncrement.DayOfWeek != DayOfWeek.Wednesday)
            {
                dateIncrement = dateIncrement.AddDays(1);
            }
            for (DateTime endDate = startDate.AddYears(2); dateIncrement < endDate; dateIncrement = dateIncrement.AddDays(7))
            {
                daysCollection.Add(dateIncrement);
            }
            return daysCollection;
        }

        public static List<DateTime> juevesDelAnio(DateTime startDate)
        {
            DateTime dateIncrement = startDate;
            List<DateTime> daysCollection = new List<DateTime>();
            while (dateIncrement.DayOfWeek != DayOfWeek.Thursday)
            {
                dateIncrement = dateIncrement.AddDays(1);
            }
            for (DateTime endDate = startDate.AddYears(2); dateIncrement < endDate; dateIncrement = dateIncrement.AddDays(7))
            {
                daysCollection.Add(dateIncrement);
            }
            return daysCollection;
        }
        public static List<DateTime> viernesDelAnio(DateTime startDate)
        {
            DateTime dateIncrement = startDate;
            List<DateTime> daysCollection = new List<DateTime>();
            while (dateIncrement.DayOfWeek != DayOfWeek.Friday)
            {
                dateIncrement = dateIncrement.AddDays(1);
            }
            for (DateTime endDate = startDate.AddYears(2); dateIncrement < endDate; dateIncrement = dateIncrement.AddDays(7))
            {
                daysCollection.Add(dateIncrement);
            }
            return daysCollection;
        }

        /// <summary>
        /// Sets every field of the shared publication state to null. The terms form calls it after
        /// the PDF is saved, and that form loads no terms text while folio is empty.
        /// </summary>
        public static void inicializaVariablesGlobales()
        {
            clsGlobalPublicacion.folio = null;
            clsGlobalPublicacion.nombreLicitacion = null;
            clsGlobalPublicacion.referencia = null;
            clsGlobalPublicacion.fechaPublicacion = null;
            clsGlobalPublicacion.tipoPublicacion = null;
            clsGlobalPublicacion.stamp = null;
            clsGlobalPublicacion.valido = null;
            clsGlobalPublicacion.razonSocial = null;
            clsGlobalPublicacion.fechaPresentacion = null;
            clsGlobalPublicacion.montoEfectivamentePagado = null;
            clsGlobalPublicacion.llavePago = null;
            clsGlobalPublicacion.noOperacion = null;
            clsGlobalPublicacion.md5 = null;
            clsGlobalPublicacion.tipoPersona = null;
            clsGlobalPublicacion.nombrePDF = null;
            clsGlobalPublicacion.nombrePublicador = null;
            clsGlobalPublicacion.cargoPublicador = null;
            clsGlobalPublicacion.areaPublicador = null;
        }

        /// <summary>
        /// Tuesdays and Thursdays for tenders. On Monday, or Tuesday before 15:00, the first day is
        /// that week's Thursday; otherwise the search starts tomorrow and stops at the next
        /// Tuesday, so Wednesday gives the Tuesday six days later and Tuesday at 16:00 the one
        /// seven days later.
        /// </summary>
        public static List<DateTime> diasParaLicitacion()
        {
            List<DateTime> daysCollection = new List<DateTime>();
            DateTime fecha = DateTime.Now;
            DateTime startDate = DateTime.Today;

            // The cutoff is today's short date text with 15:00 appended, parsed back with the
            // current culture.
            if (fecha.DayOfWeek == DayOfWeek.Monday || (fecha.DayOfWeek == DayOfWeek.Tuesday && fecha < DateTime.Parse(fecha.ToShortDateString()+" 15:00:00.000")))
            {
                while (startDate.DayOfWeek != DayOfWeek.Thursday)
                {
                    startDate = startDate.AddDays(1); 
                }

            }
            else
            {
                startDate = startDate.AddDays(1);
                while (startDate.DayOfWeek != DayOfWeek.Tuesday)
                {
                    startDate = startDate.AddDays(1);
                }
            }

            // Both blocks share one start, so after a Tuesday start the first Thursday is two days
            // later; all Tuesdays come before all Thursdays.
            daysCollection.AddRange(martesDelAnio(startDate));
            daysCollection.AddRange(juevesDelAnio(startDate));

            return daysCollection;
        }

        /// <summary>
        /// Weekdays for notices. If today is a weekend day it moves to Monday and fecha becomes
        /// that Monday at midnight, so the cutoff check then always takes the first branch. Before
        /// 15:00 the first day is two days ahead, otherwise three, then pushed past any weekend:
        /// Thursday at 10:00 lands on Saturday and moves to Monday, Friday at 16:00 lands on
        /// Monday, and Saturday gives Wednesday.
        /// </summary>
        public static List<DateTime> diasParaAvisos()
        {
            List<DateTime> daysCollection = new List<DateTime>();
            DateTime fecha = DateTime.Now;
            DateTime startDate = DateTime.Today;
            while (startDate.DayOfWeek == DayOfWeek.Saturday || startDate.DayOfWeek == DayOfWeek.Sunday)
            {
                startDate = startDate.AddDays(1); 
                fecha = startDate;
            }

            
            if (fecha < DateTime.Parse(fecha.ToShortDateString() + " 15:00:00.000"))
            {
                startDate = startDate.AddDays(2); 
                while (startDate.DayOfWeek == DayOfWeek.Saturday || startDate.DayOfWeek == DayOfWeek.Sunday)
                {
                    startDate = startDate.AddDays(1);
                }
            }
            else
            {
               
                startDate = startDate.AddDays(3);
                while (startDate.DayOfWeek == DayOfWeek.Saturday || startDate.DayOfWeek == DayOfWeek.Sunday)
                {
                    startDate = startDate.AddDays(1);
                }
            }

            // Five blocks, Monday to Friday, each running two years from startDate: every weekday
            // is present but grouped by weekday, not in calendar order.
            daysCollection.AddRange(lunesDelAnio(startDate));
            daysCollection.AddRange(martesDelAnio(startDate));
            daysCollection.AddRange(miercolesDelAnio(startDate));
            daysCollection.AddRange(juevesDelAnio(startDate));
            daysCollection.AddRange(viernesDelAnio(startDate));

            return daysCollection;
        }

        /// <summary>
        /// Wednesdays for vacancies. Thursday, or Friday before 15:00, gives the coming Wednesday;
        /// every other case first jumps a week. Monday gives the Wednesday nine days later,
        /// Wednesday the one seven days later, Thursday six days later and Saturday eleven.
        /// </summary>
        public static List<DateTime> diasParaVacantes()
        {
            
            List<DateTime> daysCollection = new List<DateTime>();
            DateTime fecha = DateTime.Now;
            DateTime startDate = DateTime.Today;
            if (fecha.DayOfWeek == DayOfWeek.Monday || fecha.DayOfWeek == DayOfWeek.Tuesday || fecha.DayOfWeek == DayOfWeek.Wednesday)
            {
                // The seven-day jump skips this week's Wednesday, including today when today is
                // Wednesday.
                startDate = startDate.AddDays(7);
                while (startDate.DayOfWeek != DayOfWeek.Wednesday)
                {
                    startDate = startDate.AddDays(1);
                }
            }
            else
            {
                if (fecha.DayOfWeek == DayOfWeek.Thursday || (fecha.DayOfWeek == DayOfWeek.Friday && fecha < DateTime.Parse(fecha.ToShortDateString() + " 15:00:00.000")))
                {
                    while (startDate.DayOfWeek != DayOfWeek.Wednesday)
                    {
                        startDate = startDate.AddDays(1);
                    }
                }
                else
                {
                    startDate = startDate.AddDays(7);
                    while (startDate.DayOfWeek != DayOfWeek.Wednesday)
                    {
                        startDate = startDate.AddDays(1);
                    }
                }

                
            }

            daysCollection.AddRange(miercolesDelAnio(startDate));
            return daysCollection;
        }
        
    }
    
}
