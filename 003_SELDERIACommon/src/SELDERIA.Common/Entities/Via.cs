/*
 * Plain data carrier: an integer nId plus two strings, no behavior.
 */
namespace SELDERIA.Common.Entities
{
    public class Via
    {
        public int nId { get; set; }
        public string cCodVia { get; set; }
        public string cDesVia { get; set; }
    }
}
