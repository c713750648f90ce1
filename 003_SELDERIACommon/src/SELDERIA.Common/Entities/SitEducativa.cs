/*
 * Plain data carrier: an integer nId plus three strings, no behavior.
 */
namespace SELDERIA.Common.Entities
{
    public class SitEducativa
    {
        public int nId { get; set; }
        public string cCodSitEduc { get; set; }
        public string cDesSitEduc { get; set; }
        public string cDesAbrevSitEdu { get; set; }
    }
}
