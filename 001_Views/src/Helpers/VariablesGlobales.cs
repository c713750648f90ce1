/*
 * Holds shared app state as static properties, so all code reads and writes one copy: applicant
 * records, a string list, user data, and company, token and payroll ids. Nothing is initialised
 * here, so references start null and ints start at zero until assigned.
 */
using SELDERIA.Common.Entities;

namespace SELDERIA.Helpers
{
    public static class VariablesGlobales
    {
        #region Postulante
        public static Postulante gvPostulante { get; set; }
        public static PostulanteSalud gvPostulanteSalud { get; set; }
        public static PostulanteDocumento gvPostulanteDocumento { get; set; }

        #endregion

        #region Listas
        public static System.Collections.Generic.List<string> ListRptAfirmacion { get; set; }
        #endregion

        #region Usuario
        public static int IdUsuario { get; set; }
        public static string NomUsuario { get; set; }
        public static string CodUsuario { get; set; }
        /// <summary>
        /// This setter and the next two are internal, so only this assembly can assign them.
        /// </summary>
        public static string NomLetrasUsuario { get; internal set; }
        public static int IdSysLog { get; internal set; }
        public static int TimerSesion { get; internal set; }
        #endregion

        #region Trabajador
        public static int IdEmpresa { get; set; }
        public static string DesEmpresa { get; set; }
        public static string Token { get; set; }   
        public static string TokenBlob { get; set; }

        public static int nIdTrabajador { get; set; }
        public static int nIdTrabPlanilla { get; set; }
        public static int nIdPlanilla { get; set; }
        public static string cDesPlanilla { get; set; }


        #endregion
    }
}
