/*
 * Filter node that wraps another node as its operand. Acepta passes this wrapper, not the inner
 * node, to the visitor, which must visit Valor itself.
 */
namespace Dalrazo.Filtros
{
    public class NodoFiltroDistinto : INodoFiltro
    {
        public INodoFiltro Valor
        {
            get;
            private set;
        }

        public NodoFiltroDistinto(INodoFiltro p_valor)
        {
            Valor = p_valor;
        }

        public void Acepta(IVisitanteNodoFiltro p_visitante)
        {
            p_visitante.Visita(this);
        }
    }
}
