/*
 * Plain data carrier: an integer nId and a string cNombre.
 */
namespace SELDERIA.Common.Entities
{
    public class SugerenciaTipo
    {
        public int nId { get; set; }
        public string cNombre { get; set; }
    }
}
