/*
 * One step of a path: a filter name, an optional condition from a [..] block and an optional next
 * step. ToString writes name[condition]/next recursively.
 */
namespace Dalrazo.Filtros {
    public class Selector {
        public Selector(string p_filtro, Condicion p_condicion, Selector p_subselector=null) {
            Filtro = p_filtro;
            Condicion = p_condicion;
            Subselector = p_subselector;
        }

        public string Filtro { get; }
        public Condicion Condicion { get; }
        /// <summary>
        /// Settable so the parser can append steps after creation.
        /// </summary>
        public Selector Subselector { get; set; }

        public override string ToString()
            => $"{Filtro}{(Condicion==null?"":"["+Condicion.ToString()+"]")}{(Subselector==null?"":"/" + Subselector.ToString())}";
    }
}
