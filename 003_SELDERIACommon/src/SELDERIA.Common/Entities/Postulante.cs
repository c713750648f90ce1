/*
 * Flat data carrier with no behavior that gathers many string descriptions with a few int ids, a
 * flag and two dates into one object. A second group prefixed cHijo or dHijo repeats several of
 * the top-level document, name and date fields. Nothing here checks that fields agree, so any
 * consistency rules live in whoever fills or reads the object.
 */
using System;

namespace SELDERIA.Common.Entities
{
    public class Postulante
    {
        public string cDesPaisEmiDoc { get; set; }

        public string cDesTipDoc { get; set; }
        public string cNumTipDocumento { get; set; }

        public string cApellidoPaterno { get; set; }
        public string cApellidoMaterno { get; set; }
        public string cNombres { get; set; }
        public string cNombresFam { get; set; }

        public string cDesSexo { get; set; }
        public string cDesEstCivil { get; set; }

        public string cTelefono { get; set; }
        public string cTelefonoFam { get; set; }

        public string cDireccionFam { get; set; }

        public string cCorreoElec { get; set; }

        public string cRutaPerfil { get; set; }
        public string cRutaDocIden { get; set; }
        public string cRutaRecibo { get; set; }
        public string cRutaCVacunacion { get; set; }
        public string cRutaCertiAdulto { get; set; }
        public string cRutaHijoDocIden { get; set; }

        /// <summary>
        /// Int ids such as this one and nIdNacUbigeo are 0 when not set, not null.
        /// </summary>
        public int nIdDirUbigeo { get; set; }
        public string cDirDesVia { get; set; }
        public string cDirDesZona { get; set; }
        public string cDirNomVia { get; set; }
        public string cDirNomZona { get; set; }

        public int nIdNacUbigeo { get; set; }
        public string cDesNacionalidad { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value is DateTime.MinValue rather than null, unlike
        /// dHijoFechaNacimiento below.
        /// </summary>
        public DateTime dFechaNacimiento { get; set; }

        public string cDesSucursal { get; set; }

        public int nIdCita { get; set; }
        /// <summary>
        /// The date travels as a string next to the int nIdCita, so its format is set by the
        /// producer.
        /// </summary>
        public string cCitaFecha { get; set; }

        /// <summary>
        /// Newtonsoft writes this property under the exact casing nidArea; when reading, it matches
        /// names case-insensitively by default.
        /// </summary>
        public int nidArea { get; set; }

        public string cTrabEstadoIngreso { get; set; }

        public string cDesSitEducativa { get; set; }
        public string cDesRegEducativa { get; set; }
        public string cDesTipoInstEduc { get; set; }
         public string cDesInstitucion { get; set; }
        public string cDesEspecialidad { get; set; }
        public int nAnioEgreso { get; set; }

        /// <summary>
        /// Defaults to false when not sent.
        /// </summary>
        public bool bHijosMenorEdad { get; set; }

        public string cHijoDesPaisEmiDoc { get; set; }
        public string cHijoDesTipDoc { get; set; }
        public string cHijoNumTipDocumento { get; set; }
        public string cHijoNombres { get; set; }
        public string cHijoApellidoPaterno { get; set; }
        public string cHijoApellidoMaterno { get; set; }
        public string cHijoDesSexo { get; set; }
        /// <summary>
        /// Nullable, so this date can be absent; callers must check HasValue before reading it.
        /// </summary>
        public DateTime? dHijoFechaNacimiento { get; set; }

        public int nIdComunicacion { get; set; }

        public string cFirma { get; set; }
    }
}
