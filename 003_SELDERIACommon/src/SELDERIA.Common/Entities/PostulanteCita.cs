/*
 * Plain data carrier: an int nId and a date held as string cFecha.
 */
namespace SELDERIA.Common.Entities
{
    public class PostulanteCita
    {
        public int nId { get; set; }
        public string cFecha { get; set; }
    }
}
