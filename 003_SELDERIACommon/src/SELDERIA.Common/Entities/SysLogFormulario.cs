/*
 * Plain data carrier of int ids and strings with no behavior; nTipoAccion is a bare int whose
 * values are not constrained here.
 */
namespace SELDERIA.Common.Entities
{
    public class SysLogFormulario
    {
        public int nId { get; set; }
        public int nIdSysUsuario { get; set; }
        public int nIdSysLogAcceso { get; set; }
        public int nIdSysTabla { get; set; }
        public int nIdSysFormulario { get; set; }
        public string cNomSysFormulario { get; set; }
        public string cDesSysFormulario { get; set; }
        public int nTipoAccion { get; set; }
        public string cCodAcceso { get; set; }
        public int nIdRelacion { get; set; }
        public int nIdEmpresa { get; set; }
        public string cUsuarioCreacion { get; set; }
    }
}
