/*
 * Plain data carrier: an integer nId plus two strings, no behavior.
 */
namespace SELDERIA.Common.Entities
{
    public class Nacionalidad
    {
        public int nId { get; set; }
        public string cCodNacionalidad { get; set; }
        public string cDesNacionalidad { get; set; }
    }
}
