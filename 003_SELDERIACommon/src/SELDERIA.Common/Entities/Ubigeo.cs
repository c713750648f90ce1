/*
 * Plain data carrier with its own nId, an int nParentId, three more int ids and one string.
 */
namespace SELDERIA.Common.Entities
{
    public class Ubigeo
    {
        public int nId { get; set; }
        public int nParentId { get; set; }
        public int nIdDepartamento { get; set; }
        public int nIdProvincia { get; set; }
        public int nIdDistrito { get; set; }
        public string cDesUbigeo { get; set; }
    }
}
