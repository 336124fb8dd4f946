using System.Collections.Generic;
using System.Linq;

namespace Dalrazo.Filtros
{
    public static class Paginacion
	{
		public static IEnumerable<T> AplicaPaginacion<T>(this IEnumerable<T> p_consulta, int? p_pagina, int? p_elementos)
		{
			if (!p_elementos.HasValue)
				return p_consulta;

			int l_elementos = p_elementos.Value;
			int l_pagina = 1;

			if (p_pagina.HasValue)
			{
				l_pagina = p_pagina.Value;
			}

            return p_consulta.Skip(l_elementos * (l_pagina - 1)).Take(l_elementos);
		}
	}
}
