/*
 * Keeps sort fields as (name, descending) pairs in the order they were given.
 */
using System;

namespace Dalrazo.Filtros
{
    public class Ordenacion
    {
        public Ordenacion(params (String p_campo, Boolean p_descendente)[] p_campos)
        {
            // The array is kept as it was passed, not copied.
            Campos = p_campos;
        }

        public (String Campo, Boolean Descendente)[] Campos
        {
            get;
            private set;
        }
    }
}
