/*
 * Exception type for errors in filter conditions; its four constructors only pass their arguments
 * to the matching base Exception constructors, including the protected serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace Dalrazo.Filtros
{
    [Serializable]
    public class CondicionException : Exception
    {
        public CondicionException()
        {
        }

        public CondicionException(String p_mensaje) : base(p_mensaje)
        {
        }

        public CondicionException(String p_mensaje, Exception? p_anidada) : base(p_mensaje, p_anidada)
        {
        }

        protected CondicionException(SerializationInfo p_info, StreamingContext p_contexto) : base(p_info, p_contexto)
        {
        }
    }
}
