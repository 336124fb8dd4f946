/*
 * Filter node that pairs a comparison operator with the text to compare against. Acepta hands the
 * node to the visitor's Visita overload for this type, so each visitor picks its behaviour by node
 * type.
 */
using System;

namespace Dalrazo.Filtros
{
    public class NodoFiltroComparacion : INodoFiltro
    {
        public NodoFiltroOperador Operador
        {
            get;
            private set;
        }

        public String Texto
        {
            get;
            private set;
        }

        public NodoFiltroComparacion(NodoFiltroOperador p_operador, String p_texto)
        {
            Operador = p_operador;
            Texto = p_texto;
        }

        public void Acepta(IVisitanteNodoFiltro p_visitante)
        {
            p_visitante.Visita(this);
        }
    }
}
