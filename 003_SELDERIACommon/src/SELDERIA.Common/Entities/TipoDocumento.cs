/*
 * Plain data carrier: an integer nId plus three strings, no behavior.
 */
namespace SELDERIA.Common.Entities
{
    public class TipoDocumento
    {
        public int nId { get; set; }
        public string cCodTipDoc { get; set; }
        public string cDesTipDoc { get; set; }
        public string cDesAbrTipDoc { get; set; }
    }
}
