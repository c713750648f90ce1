/*
 * Plain data carrier with the same properties as Comunicado; nIdEmpresa is a string here while the
 * other ids are ints.
 */
namespace SELDERIA.Common.Entities
{
    public class Reglamento
    {
        public int nId { get; set; }
        public int nIdPlanilla { get; set; }
        public int nAnio { get; set; }
        public int nNroMes { get; set; }

        public string cNombre { get; set; }
        public string cNombreBlob { get; set; }
        public string cNombreBlobExt { get; set; }
        public string cNombreAbre { get; set; }
        public string cDescripcion { get; set; }

        public string nIdEmpresa { get; set; }
    }
}
