/*
 * Plain data carrier with no nId of its own: four int ids link it to other records, and three
 * strings carry its content.
 */
namespace SELDERIA.Common.Entities
{
    public class Sugerencia
    {
        public int nIdEmpresa { get; set; }
        public int nIdSysUsuario { get; set; }
        public int nIdTrabajador { get; set; }
        public string cDescripcion { get; set; }
        public int nIdTipoSugerencia { get; set; }
        public string cUsuarioCreacion { get; set; }
        public string cFirma { get; set; }
    }
}
