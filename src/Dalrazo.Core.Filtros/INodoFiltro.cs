/*
 * Filter nodes use the visitor pattern to pass a visitor to their own type.
 */
namespace Dalrazo.Filtros
{
    public interface INodoFiltro
    {
        void Acepta(IVisitanteNodoFiltro p_visitante);
    }
}
