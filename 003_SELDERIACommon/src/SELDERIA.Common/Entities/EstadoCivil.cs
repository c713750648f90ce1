/*
 * Plain data carrier: an integer nId plus two strings, no behavior.
 */
namespace SELDERIA.Common.Entities
{
    public class EstadoCivil
    {
        public int nId { get; set; }
        public string cCodEstCivil { get; set; }
        public string cDesEstCivil { get; set; }
    }
}
