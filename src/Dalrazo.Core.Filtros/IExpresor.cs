/*
 * Declares something initialised from property and comparator expressions, case sensitivity and an
 * optional converter, exposing a nullable Expr.
 */
using System;
using System.Linq.Expressions;

namespace Dalrazo.Filtros
{
    public interface IExpresor
    {
        Expression? Expr
        {
            get;
        }

        void Inicializa(Expression p_propiedad, Expression p_comparador, Boolean p_sensibleMayusculas, Func<String, Object>? p_convertidor);
    }
}
