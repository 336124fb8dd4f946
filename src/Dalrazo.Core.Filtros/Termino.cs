/*
 * A term is an array of selector/criterion pairs. The string constructor makes one pair with a
 * null selector and an exact, case-sensitive value.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalrazo.Filtros {
    public class Termino {
        public (Selector, Criterio)[] Factores { get; private set; }

        public Termino(string p_valor) {
            Factores = new []{(default(Selector), Criterio.Exacta(p_valor))};
        }
        public Termino(IEnumerable<(Selector, Criterio)> p_factores) {
            Factores = p_factores.ToArray();
        }
    }
}
