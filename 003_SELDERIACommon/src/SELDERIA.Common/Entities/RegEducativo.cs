/*
 * Plain data carrier: an integer nId plus two strings, no behavior.
 */
namespace SELDERIA.Common.Entities
{
    public class RegEducativo
    {
        public int nId { get; set; }
        public string cCodRegEduc { get; set; }
        public string cDesRegEduc { get; set; }
    }
}
