/*
 * Filter node that holds a pattern text exactly as passed. Acepta dispatches to the visitor's
 * overload for pattern nodes.
 */
using System;

namespace Dalrazo.Filtros
{
    public class NodoFiltroPatron : INodoFiltro
    {
        public String Texto
        {
            get;
            private set;
        }

        public NodoFiltroPatron(String p_texto)
        {
            Texto = p_texto;
        }

        public void Acepta(IVisitanteNodoFiltro p_visitante)
        {
            p_visitante.Visita(this);
        }
    }
}
