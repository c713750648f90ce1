/*
 * Plain data carrier: an integer nId plus two strings, no behavior.
 */
namespace SELDERIA.Common.Entities
{
    public class PaisEmisorDocumento
    {
        public int nId { get; set; }
        public string cCodPaisEmiDoc { get; set; }
        public string cDesPaisEmiDoc { get; set; }
    }
}
