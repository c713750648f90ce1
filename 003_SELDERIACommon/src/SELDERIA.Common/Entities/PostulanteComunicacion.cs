/*
 * Plain data carrier: an integer nId and a string cDescripcion.
 */
namespace SELDERIA.Common.Entities
{
    public class PostulanteComunicacion
    {
        public int nId { get; set; }
        public string cDescripcion { get; set; }
    }
}
