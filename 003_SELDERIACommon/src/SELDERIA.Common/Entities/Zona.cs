/*
 * Plain data carrier: an integer nId plus two strings, no behavior.
 */
namespace SELDERIA.Common.Entities
{
    public class Zona
    {
        public int nId { get; set; }
        public string cCodZona { get; set; }
        public string cDesZona { get; set; }
    }
}
