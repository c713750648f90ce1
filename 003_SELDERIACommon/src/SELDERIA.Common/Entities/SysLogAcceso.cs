/*
 * Plain data carrier with no behavior; dFecha and dHora are two separate DateTime values, so
 * whoever fills them decides which part of each holds meaning.
 */
using System;

namespace SELDERIA.Common.Entities
{
    public class SysLogAcceso
    {
        public int nIdUsuario { get; set; }
        public string cCodApp { get; set; }
        public DateTime dFecha { get; set; }
        public DateTime dHora { get; set; }
        public string cCodAcceso { get; set; }

        public string cDispositivo { get; set; }
        public string cVersionSistema { get; set; }
        public string cVersionAPP { get; set; }
        public string cIMEI { get; set; }
        public string cProveedor { get; set; }
        public string cNumero { get; set; }
        public int nIdRelacion { get; set; }
        public int nIdEmpresa { get; set; }
        /// <summary>
        /// Defaults to false when not sent.
        /// </summary>
        public bool bCierreTiempo { get; set; }
        public string cUsuarioCreacion { get; set; }
        /// <summary>
        /// Strings such as this and cTokenFirebase may be left null, since nothing here requires
        /// them.
        /// </summary>
        public string cDispositivoTipo { get; set; }
        public string cTokenFirebase { get; set; }
    }
}
