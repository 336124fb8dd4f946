/*
 * A visitor handles each of the eight filter node kinds through its own overload.
 */
namespace Dalrazo.Filtros
{
    public interface IVisitanteNodoFiltro
    {
        void Visita(NodoFiltroComparacion p_nodo);

        void Visita(NodoFiltroDistinto p_nodo);

        void Visita(NodoFiltroO p_nodo);

        void Visita(NodoFiltroY p_nodo);

        void Visita(NodoFiltroPatron p_nodo);

        void Visita(NodoFiltroLiteral p_nodo);

        void Visita(NodoFiltroNulo p_nodo);

        void Visita(NodoFiltroRango p_nodo);
    }
}
