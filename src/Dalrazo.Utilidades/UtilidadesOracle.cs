using System;

namespace Dalrazo.Utilidades
{
    public static class UtilidadesOracle
    {
        public static Boolean OracleLike(String p_valor, String p_patron)
        {
            // Como el LIKE de Oracle: '%' es cualquier secuencia (también vacía), '_' un carácter y el resto, él mismo.
            if (p_valor == null || p_patron == null)
            {
                return false;
            }

            Int32 v_valor = 0;
            Int32 v_patron = 0;
            Int32 v_ultimoPorcentaje = -1;
            Int32 v_valorTrasPorcentaje = 0;

            while (v_valor < p_valor.Length)
            {
                if (v_patron < p_patron.Length && p_patron[v_patron] == '%')
                {
                    v_ultimoPorcentaje = v_patron++;
                    v_valorTrasPorcentaje = v_valor;
                }
                else if (v_patron < p_patron.Length && (p_patron[v_patron] == '_' || p_patron[v_patron] == p_valor[v_valor]))
                {
                    v_patron++;
                    v_valor++;
                }
                else if (v_ultimoPorcentaje >= 0)
                {
                    // El último '%' se traga un carácter más y se vuelve a probar lo que le sigue.
                    v_patron = v_ultimoPorcentaje + 1;
                    v_valor = ++v_valorTrasPorcentaje;
                }
                else
                {
                    return false;
                }
            }

            while (v_patron < p_patron.Length && p_patron[v_patron] == '%')
            {
                v_patron++;
            }

            return v_patron == p_patron.Length;
        }
    }
}
