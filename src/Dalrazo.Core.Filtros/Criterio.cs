/*
 * Holds the value to compare, how it is matched and whether case matters. The parser builds it as
 * exact and case-sensitive unless options say otherwise.
 */
namespace Dalrazo.Filtros {
    public class Criterio{
        public Criterio(string p_busqueda, TipoCoincidencia p_coincidencia, bool p_sensibleMayusculas) {
            Busqueda = p_busqueda;
            Coincidencia = p_coincidencia;
            SensibleMayusculas = p_sensibleMayusculas;
        }

        public string Busqueda { get; private set; }
        public TipoCoincidencia Coincidencia { get; private set; }
        public bool SensibleMayusculas { get;  private set; }

        /// <summary>
        /// Each factory fixes the match kind, and case sensitivity defaults to true, matching the
        /// parser's default.
        /// </summary>
        public static Criterio Exacta(string p_busqueda, bool p_sensibleMayusculas=true)
            => new Criterio(p_busqueda, TipoCoincidencia.Exacta, p_sensibleMayusculas);
        public static Criterio Patron(string p_busqueda, bool p_sensibleMayusculas=true)
            => new Criterio(p_busqueda, TipoCoincidencia.Patron, p_sensibleMayusculas);
        public static Criterio Condicion(string p_busqueda, bool p_sensibleMayusculas=true)
            => new Criterio(p_busqueda, TipoCoincidencia.Condicion, p_sensibleMayusculas);
    }
}
