/*
 * Filter node that joins two operand nodes, Primero and Segundo. Acepta visits only this node, so
 * the visitor decides whether to descend into both operands and in which order.
 */
namespace Dalrazo.Filtros
{
    public class NodoFiltroO : INodoFiltro
    {
        public INodoFiltro Primero
        {
            get;
            private set;
        }

        public INodoFiltro Segundo
        {
            get;
            private set;
        }

        public NodoFiltroO(INodoFiltro p_primero, INodoFiltro p_segundo)
        {
            Primero = p_primero;
            Segundo = p_segundo;
        }

        public void Acepta(IVisitanteNodoFiltro p_visitante)
        {
            p_visitante.Visita(this);
        }
    }
}
