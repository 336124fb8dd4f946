/*
 * Lists the four ordering comparisons. Their underlying values are 0 to 3 in declaration order.
 */
namespace Dalrazo.Filtros
{
    public enum NodoFiltroOperador
    {
        Menor,
        Mayor,
        MenorIgual,
        MayorIgual
    }
}
