/*
 * Plain data carrier: an integer nId plus two strings, no behavior.
 */
namespace SELDERIA.Common.Entities
{
    public class TipoInstitucion
    {
        public int nId { get; set; }
        public string cCodTipInstitucion { get; set; }
        public string cDesTipInstitucion { get; set; }
    }
}
