/*
 * Holds one page of a listing: its elements plus the numbers of the first, previous, next and last
 * pages. The constructor sets every value once and stores it as given, and each page number is
 * nullable.
 */
using System;
using System.Collections.Generic;

namespace Dalrazo.Filtros
{
    public class ListadoPaginado<T>
    {
        public ListadoPaginado(IEnumerable<T> p_elementos, Int32? p_paginaPrimera, Int32? p_paginaAnterior, Int32? p_paginaSiguiente, Int32? p_paginaUltima)
        {
            Elementos = p_elementos;
            PaginaPrimera = p_paginaPrimera;
            PaginaAnterior = p_paginaAnterior;
            PaginaSiguiente = p_paginaSiguiente;
            PaginaUltima = p_paginaUltima;
        }

        public IEnumerable<T> Elementos { get; private set; }
        public Int32? PaginaPrimera { get; private set; }
        public Int32? PaginaAnterior { get; private set; }
        public Int32? PaginaSiguiente { get; private set; }
        public Int32? PaginaUltima { get; private set; }
    }
}
