/*
 * Plain data carrier: int nId, two strings, and bObligaCita, which defaults to false.
 */
namespace SELDERIA.Common.Entities
{
    public class Sucursal
    {
        public int nId { get; set; }
        public string cCodSucursal { get; set; }
        public string cDesSucursal { get; set; }
        public bool bObligaCita { get; set; }
    }
}
