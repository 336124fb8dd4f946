/*
 * Filter node with no data. Predeterminado is one shared instance, and Acepta passes it to the
 * visitor.
 */
namespace Dalrazo.Filtros
{
    public class NodoFiltroNulo : INodoFiltro
    {
        public void Acepta(IVisitanteNodoFiltro p_visitante)
        {
            p_visitante.Visita(this);
        }

        public static readonly NodoFiltroNulo Predeterminado = new NodoFiltroNulo();
    }
}
