/*
 * Names the three ways a value can match: exactly, by pattern, or by condition.
 */
namespace Dalrazo.Filtros
{
    public enum TipoCoincidencia
    {
        Exacta,
        Patron,
        Condicion
    }
}
