/*
 * Checks the ValidacionPagos publication helpers: the allowed publication dates for each kind, the
 * MD5 hex helper, and the terms HTML built from the static clsGlobalPublicacion values. The date
 * test recomputes the expected first date from the current weekday and a 15:00 cut-off. It then
 * checks only the earliest date, the allowed weekdays and that no date repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entidades;
using ValidacionPagos;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Sharing the "Firma" xUnit collection keeps these tests from running in parallel with others
    /// that change the same static publication state or open forms.
    /// </summary>
    [Collection("Firma")]
    public class ValidacionPagosTests
    {
        /// <summary>
        /// Returns the first date strictly after desde that falls on the given weekday, so asking
        /// for Tuesday from a Tuesday gives the one seven days later.
        /// </summary>
        private static DateTime Siguiente(DateTime desde, DayOfWeek dia)
        {
            do { desde = desde.AddDays(1); } while (desde.DayOfWeek != dia);
            return desde;
        }

        private static void Verifica(List<DateTime> fechas, DateTime primera, params DayOfWeek[] dias)
        {
            Assert.Equal(primera, fechas.Min());
            Assert.All(fechas, f => Assert.Contains(f.DayOfWeek, dias));
            Assert.Equal(fechas.Count, fechas.Distinct().Count());
        }

        [Fact]
        public void FechasDePublicacionRespetanDiasYHorasDeCorte()
        {
            DateTime ahora = DateTime.Now, hoy = DateTime.Today;
            bool antesDeLasTres = ahora.Hour < 15;
            DayOfWeek dia = ahora.DayOfWeek;

            // Monday, or Tuesday before 15:00, moves to the next Thursday; any later time goes to
            // the next Tuesday. For example, Tuesday at 16:00 gives the Tuesday a week later.
            DateTime licitacion = dia == DayOfWeek.Monday || (dia == DayOfWeek.Tuesday && antesDeLasTres)
                ? Siguiente(hoy, DayOfWeek.Thursday) : Siguiente(hoy, DayOfWeek.Tuesday);
            Verifica(SolicitudPublicacion.diasParaLicitacion(), licitacion, DayOfWeek.Tuesday, DayOfWeek.Thursday);

            DateTime aviso = hoy;
            if (dia == DayOfWeek.Saturday || dia == DayOfWeek.Sunday)
            {
                aviso = Siguiente(hoy, DayOfWeek.Monday).AddDays(2);
            }
            else
            {
                // Weekdays add two days before 15:00 and three after, then skip forward past a
                // weekend. For example, Thursday at 16:00 lands on Sunday and moves to Monday.
                aviso = hoy.AddDays(antesDeLasTres ? 2 : 3);
                while (aviso.DayOfWeek == DayOfWeek.Saturday || aviso.DayOfWeek == DayOfWeek.Sunday) aviso = aviso.AddDays(1);
            }
            Verifica(SolicitudPublicacion.diasParaAvisos(), aviso, DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday);
            // At least one allowed Friday must fall in a later year, so the list has to reach past
            // the end of the year.
            Assert.Contains(SolicitudPublicacion.diasParaAvisos(), f => f.DayOfWeek == DayOfWeek.Friday && f.Year > hoy.Year);

            // Because && binds tighter than ||, this reads Thursday or (Friday before 15:00).
            // Otherwise the search starts six days ahead; on a Monday that skips this week's
            // Wednesday and gives the one nine days out.
            bool semanaSiguiente = !(dia == DayOfWeek.Thursday || dia == DayOfWeek.Friday && antesDeLasTres);
            DateTime vacante = semanaSiguiente ? Siguiente(hoy.AddDays(6), DayOfWeek.Wednesday) : Siguiente(hoy, DayOfWeek.Wednesday);
            Verifica(SolicitudPublicacion.diasParaVacantes(), vacante, DayOfWeek.Wednesday);
        }

        [Fact]
        public void EncriptaMD5DaElHexadecimalDelResumen()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", new SolicitudPublicacion().encriptaMD5("abc"));
        }

        [Fact]
        public void TerminosHtmlUsaLaPublicacionGlobal()
        {
            SolicitudPublicacion.inicializaVariablesGlobales();
            clsGlobalPublicacion.folio = "SOL-2026-00042";
            clsGlobalPublicacion.fechaPublicacion = "2027-01-14";
            string licitaciones = new TerminosHTML().obtieneHTMLlicitaciones();
            string vacantes = new TerminosHTML().obtieneHTMLVacantes();
            foreach (string html in new[] { licitaciones, vacantes })
            {
                Assert.Contains(">SOL-2026-00042<", html);
                Assert.Contains(" 2027-01-14</b>", html);
                Assert.Contains(DateTime.Today.Year + ". </span>", html);
            }
            Assert.NotEqual(licitaciones, vacantes);
            // Resets the globals again so later tests in the collection don't see this folio.
            SolicitudPublicacion.inicializaVariablesGlobales();
        }
    }
}
