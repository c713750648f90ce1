/*
 * Plain data carrier with no behavior: int ids, a document type and number, and six cRuta-prefixed
 * strings.
 */
namespace SELDERIA.Common.Entities
{
    public class PostulanteDocumento
    {
        public int nId { get; set; }
        public int nIdEmpresa { get; set; }
        public int nIdTipDocumento { get; set; }
        public string cDesTipDoc { get; set; }
        public string cNumTipDocumento { get; set; }

        /// <summary>
        /// These cRuta strings parallel those in Postulante but some names differ, e.g.
        /// cRutaDocumento here versus cRutaDocIden there.
        /// </summary>
        public string cRutaPerfil { get; set; }
        public string cRutaDocumento { get; set; }
        public string cRutaRecibo { get; set; }
        public string cRutaDocumentoHijo { get; set; }
        public string cRutaCarnetVacunacion { get; set; }
        public string cRutaCertiAdulto { get; set; }

    }
}
