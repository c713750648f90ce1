/*
 * Plain data carrier with no behavior; APIServices.PostLoginAsync sends an instance of it as the
 * login body, so every property goes into that JSON.
 */
namespace SELDERIA.Common.Entities
{
    public class SysUsuario
    {
        public int nId { get; set; }
        public string cCodUsuario { get; set; }
        /// <summary>
        /// Sent in the PostLoginAsync request body along with all other properties, including unset
        /// ones as null or 0.
        /// </summary>
        public string cContrasena { get; set; }
        public int nIdEmpresa { get; set; }
        public bool bCambContrasena { get; set; }
        public string cCodPrograma { get; set; }

        public string cNroDoc { get; set; }
        public string cNomCompleto { get; set; }
        public string cNomLetras { get; set; }
        public string cNroDocumento { get; set; }
        public string cCodDispositivo { get; set; }
        public int nIdPlanilla { get; set; }
        public string cDesPlanilla { get; set; }
        public int nIdTrabajador { get; set; }
        public int nIdTrabPlanilla { get; set; }
    }
}
