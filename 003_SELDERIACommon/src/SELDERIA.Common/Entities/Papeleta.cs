/*
 * Plain data carrier with exactly the same properties as Boleta; cFechaInicio and cFechaFinal are
 * strings, so no date parsing or checking happens here.
 */
namespace SELDERIA.Common.Entities
{
    public class Papeleta
    {
        public int nId { get; set; }
        public int nAnio { get; set; }
        public string cPeriodo { get; set; }
        public string cAnioPeriodo { get; set; }
        public string cFechaInicio { get; set; }
        public string cFechaFinal { get; set; }
        public string cCarpeta { get; set; }
        public string cNomArchBol { get; set; }
        public string cNomArchBolExt { get; set; }

        public string cFirma { get; set; }
        public string cUsuarioModificacion { get; set; }
    }
}
