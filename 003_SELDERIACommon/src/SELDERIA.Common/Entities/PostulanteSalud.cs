/*
 * Plain data carrier with no behavior, identified by nId, nIdEmpresa and a document type and
 * number, followed by groups of bool flags. Some flags have a companion value: a string after
 * bAlergiaMed and bEnfermedad_Cirugia, and an int ending in Fre after each bHN flag.
 */
namespace SELDERIA.Common.Entities
{
    public class PostulanteSalud
    {
        public int nId { get; set; }
        public int nIdEmpresa { get; set; }
        public int nIdTipDocumento { get; set; }
        public string cDesTipDoc { get; set; }
        public string cNumTipDocumento { get; set; }
        /// <summary>
        /// The class does not tie a flag to its companion text, so text may be set while the flag
        /// is false.
        /// </summary>
        public bool bAlergiaMed { get; set; }
        public string cAlergiaMed { get; set; }

        /// <summary>
        /// Each bHN flag pairs with the int that follows it; both default to false and 0 when
        /// unset.
        /// </summary>
        public bool bHNAlcohol { get; set; }
        public int nHNAlcoholFre { get; set; }
        public bool bHNTabaco { get; set; }
        public int nHNTabacoFre { get; set; }
        public bool bHNMedicamento { get; set; }
        public int nHNMedicamentoFre { get; set; }
        public bool bHNOtros { get; set; }
        public int nHNOtrosFre { get; set; }

        public bool bDiabetes { get; set; }
        public bool bHipertensionArterial { get; set; }
        public bool bAsmaBronquial { get; set; }
        public bool bHepatitisB { get; set; }
        public bool bConvulsiones { get; set; }
        public bool bMigrana { get; set; }
        public bool bEnfermedadOncologica { get; set; }
        public bool bRinitisAlergica { get; set; }
        public bool bOftalmologica { get; set; }
        public bool bCongenitas { get; set; }
        public bool bTBC { get; set; }
        public bool bCirugia { get; set; }
        public bool bGastritis { get; set; }
        public bool bEnfermedad_Cirugia { get; set; }
        public string cEnfermedad_Cirugia { get; set; }

        /// <summary>
        /// These nFam values are ints, not bools, and their allowed range is not constrained here.
        /// </summary>
        public int nFamHipertensionArterial { get; set; }
        public int nFamAsmaAlergia { get; set; }
        public int nFamConvulsiones { get; set; }
        public int nFamDiabetes { get; set; }
        public int nFamArtritis { get; set; }
        public int nFamCancer { get; set; }
        public string cFamOtrosAnt { get; set; }

        /// <summary>
        /// The bSR flags default to false when not sent.
        /// </summary>
        public bool bSRExtranjeroLima { get; set; }
        public bool bSRContactoCovid { get; set; }
        public bool bSRHospitalizado { get; set; }
        public bool bSRResfriado { get; set; }
        public bool bSRFiebre { get; set; }
    }
}
