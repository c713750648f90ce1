/*
 * Plain data carrier: an integer nId plus three strings, no behavior.
 */
namespace SELDERIA.Common.Entities
{
    public class RegimenPensionario
    {
        public int nId { get; set; }
        public string cCodRegPensionario { get; set; }
        public string cDesRegPensionario { get; set; }
        public string cAbreRegPensionario { get; set; }
    }
}
