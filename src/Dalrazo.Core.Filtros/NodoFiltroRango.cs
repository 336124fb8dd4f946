/*
 * Filter node that holds its lower and upper bounds as strings, kept exactly as passed. Any
 * ordering between Desde and Hasta is left to the visitor that Acepta dispatches to.
 */
using System;

namespace Dalrazo.Filtros
{
    public class NodoFiltroRango : INodoFiltro
    {
        public String Desde
        {
            get;
            private set;
        }

        public String Hasta
        {
            get;
            private set;
        }

        public NodoFiltroRango(String p_desde, String p_hasta)
        {
            Desde = p_desde;
            Hasta = p_hasta;
        }

        public void Acepta(IVisitanteNodoFiltro p_visitante)
        {
            p_visitante.Visita(this);
        }
    }
}
