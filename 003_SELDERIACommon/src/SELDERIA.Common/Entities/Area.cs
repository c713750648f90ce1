/*
 * Plain data carrier with an integer nId and a string cDescripcion.
 */
namespace SELDERIA.Common.Entities
{
    public class Area
    {
        public int nId { get; set; }
        public string cDescripcion { get; set; }
    }
}
