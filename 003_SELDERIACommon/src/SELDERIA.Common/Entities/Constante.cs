/*
 * Plain data carrier of three strings and one int, nSubCodConstante, with no behavior.
 */
namespace SELDERIA.Common.Entities
{
    public class Constante
    {
        public string cCodConstante { get; set; }
        public string cDesConstante { get; set; }
        public int nSubCodConstante { get; set; }
        public string cDesSubCodConstante { get; set; }
    }
}
