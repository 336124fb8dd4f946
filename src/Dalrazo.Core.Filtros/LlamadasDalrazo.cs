/*
 * Builds the JSON option strings for listing and loading calls. Both methods serialize the same
 * anonymous object with the same converters, so the same arguments give identical output.
 */
using System;
using System.Text.Json;

namespace Dalrazo.Filtros
{
    public static class LlamadasDalrazo
    {
        public static String OpcionesListado(Condicion? p_condicion, Ordenacion? p_orden, Int32? p_pagina, Int32? p_elementos)
        {
            var opciones = new JsonSerializerOptions();
            opciones.Converters.Add(ConversorDeCondicion.Predeterminado);
            opciones.Converters.Add(ConversorDeOrdenacion.Predeterminado);

            // Page 0 becomes null, while other pages, negatives included, pass through. Element
            // counts above zero pass, and zero, negatives or null become null because a lifted
            // comparison with null is false. Example: page 0 with 20 elements gives P_PAGINA null
            // and P_ELEMENTOS 20.
            return JsonSerializer.Serialize(new
            {
                P_PAGINA = p_pagina == 0 ? null : p_pagina,
                P_ELEMENTOS = p_elementos > 0 ? p_elementos : null,
                P_CONDICION = p_condicion,
                P_ORDEN = p_orden
            }, opciones);
        }

        public static String OpcionesCarga(Condicion? p_condicion, Ordenacion? p_orden, Int32? p_pagina, Int32? p_elementos)
        {
            var opciones = new JsonSerializerOptions();
            opciones.Converters.Add(ConversorDeCondicion.Predeterminado);
            opciones.Converters.Add(ConversorDeOrdenacion.Predeterminado);

            return JsonSerializer.Serialize(new
            {
                P_PAGINA = p_pagina == 0 ? null : p_pagina,
                P_ELEMENTOS = p_elementos > 0 ? p_elementos : null,
                P_CONDICION = p_condicion,
                P_ORDEN = p_orden
            }, opciones);
        }
    }
}
