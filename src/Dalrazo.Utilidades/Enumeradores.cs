using System;

namespace Dalrazo.Utilidades
{
    public static class Enumeradores
    {
        public static Object MapeaEnum(String p_texto, Type p_tipo)
        {
            // El texto es el nombre de un valor (sin distinguir mayúsculas) o su número.
            return Enum.Parse(p_tipo, p_texto, true);
        }
    }
}
