/*
 * Turns a parsed filter tree into a LINQ expression tree by visiting its nodes. Inicializa must
 * run first: it stores the property expression, a comparer expression and a text-to-value
 * converter, looks up the comparer's Compare method for the property's type, and resets Expr to
 * constant true. Each Visita overload then overwrites Expr with the expression for its node.
 * Composite nodes therefore visit one child, keep its Expr in a local, visit the next child and
 * combine the two. Comparisons are built as Compare(property, value) tested against zero, not with
 * direct operators on the values.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Dalrazo.Utilidades;

namespace Dalrazo.Filtros
{
    public class Expresor : IExpresor, IVisitanteNodoFiltro
    {
        /// <summary>
        /// Turns the raw text of a literal into a value; the result is wrapped as a constant and
        /// converted to the property's type.
        /// </summary>
        protected Func<String, Object>? Convertidor
        {
            get;
            private set;
        }

        protected Expression? Comparador
        {
            get;
            private set;
        }

        protected Expression? Propiedad
        {
            get;
            private set;
        }

        /// <summary>
        /// Compare(T, T) on the comparer's type, where T is the property's type; GetMethod gives
        /// null when that type has no such overload.
        /// </summary>
        protected MethodInfo? MetodoComparar
        {
            get;
            private set;
        }

        protected Boolean SensibleMayusculas
        {
            get;
            private set;
        }

        /// <summary>
        /// Result of the last visit; once the root node has been visited it holds the whole
        /// predicate.
        /// </summary>
        public Expression? Expr
        {
            get;
            protected set;
        }

        public void Inicializa(Expression p_propiedad, Expression p_comparador, Boolean p_sensibleMayusculas, Func<String, Object>? p_convertidor)
        {
            SensibleMayusculas = p_sensibleMayusculas;
            Comparador = p_comparador;
            Convertidor = p_convertidor;
            Propiedad = p_propiedad;
            // Both parameter types are taken from the property, so the comparer must expose
            // Compare for exactly that type.
            MetodoComparar = p_comparador.Type.GetMethod("Compare", new Type[] {p_propiedad.Type, p_propiedad.Type});
            // Starting value. It stays in place when the tree is a NodoFiltroNulo, so an empty
            // filter matches everything.
            Expr = Expression.Constant(true);
        }

        public virtual void Visita(NodoFiltroComparacion p_nodo)
        {
            // The converted value becomes an Object constant, then is cast to the property's type
            // so that it fits Compare's parameters.
            UnaryExpression valorConvertido = Expression.Convert(Expression.Constant(Convertidor(p_nodo.Texto)), Propiedad.Type);
            MethodCallExpression comparacion = Expression.Call(Comparador, MetodoComparar, Propiedad, valorConvertido);
            // The sign of Compare is tested against 0: for example "<=10" becomes
            // Compare(property, 10) <= 0.
            Expr = p_nodo.Operador switch
            {
                NodoFiltroOperador.Menor      => Expression.LessThan   (comparacion, Expression.Constant(0)),
                NodoFiltroOperador.MenorIgual => Expression.LessThanOrEqual(comparacion, Expression.Constant(0)),
                NodoFiltroOperador.Mayor      => Expression.GreaterThan(comparacion, Expression.Constant(0)),
                NodoFiltroOperador.MayorIgual => Expression.GreaterThanOrEqual(comparacion, Expression.Constant(0)),
                _                             => throw new InvalidOperationException("Operador incorrecto.")
            };
        }

        public virtual void Visita(NodoFiltroDistinto p_nodo)
        {
            p_nodo.Valor.Acepta(this);

            // Negates whatever the inner node left in Expr.
            Expr = Expression.Not(Expr);
        }

        public virtual void Visita(NodoFiltroPatron p_nodo)
        {
            Object valor = Convertidor(p_nodo.Texto);

            // Patterns go through the static UtilidadesOracle.OracleLike(String, String). The
            // property is passed without conversion, so it must be string typed for the call to
            // bind.
            MethodInfo comparador = typeof(UtilidadesOracle).GetMethod("OracleLike", BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Static, null, new Type[] {typeof(String), typeof(String)}, new ParameterModifier[0]);

            Expr = Expression.Call(comparador, Propiedad, Expression.Constant(valor));
        }

        public virtual void Visita(NodoFiltroO p_nodo)
        {
            // Each child visit overwrites Expr, so the left result is saved before the right child
            // runs.
            p_nodo.Primero.Acepta(this);

            Expression comparacionIzquierda = Expr;

            p_nodo.Segundo.Acepta(this);

            Expression comparacionDerecha = Expr;

            Expr = Expression.OrElse(comparacionIzquierda, comparacionDerecha);
        }

        public virtual void Visita(NodoFiltroY p_nodo)
        {
            p_nodo.Primero.Acepta(this);

            Expression comparacionIzquierda = Expr;

            p_nodo.Segundo.Acepta(this);

            Expression comparacionDerecha = Expr;

            Expr = Expression.AndAlso(comparacionIzquierda, comparacionDerecha);
        }

        public virtual void Visita(NodoFiltroLiteral p_nodo)
        {
            UnaryExpression valorConvertido = Expression.Convert(Expression.Constant(Convertidor(p_nodo.Texto)), Propiedad.Type);
            MethodCallExpression comparacion = Expression.Call(Comparador, MetodoComparar, Propiedad, valorConvertido);
            // Equality is Compare(...) == 0, so it follows the comparer's idea of equal rather
            // than Equals.
            Expr = Expression.Equal(comparacion, Expression.Constant(0));
        }

        /// <summary>
        /// Leaves Expr untouched, so it keeps the constant true set by Inicializa.
        /// </summary>
        public virtual void Visita(NodoFiltroNulo p_nodo)
        {
        }

        public virtual void Visita(NodoFiltroRango p_nodo)
        {
            Object desde = Convertidor(p_nodo.Desde);
            Object hasta = Convertidor(p_nodo.Hasta);

            UnaryExpression valorDesdeConvertido = Expression.Convert(Expression.Constant(desde), Propiedad.Type);
            UnaryExpression valorHastaConvertido = Expression.Convert(Expression.Constant(hasta), Propiedad.Type);

            MethodCallExpression comparacionDesde = Expression.Call(Comparador, MetodoComparar, Propiedad, valorDesdeConvertido);
            MethodCallExpression comparacionHasta = Expression.Call(Comparador, MetodoComparar, Propiedad, valorHastaConvertido);

            // Inclusive at both ends: "3..5" gives Compare(p, 3) >= 0 && Compare(p, 5) <= 0.
            Expr = Expression.AndAlso(Expression.GreaterThanOrEqual(comparacionDesde, Expression.Constant(0)), Expression.LessThanOrEqual(comparacionHasta, Expression.Constant(0)));
        }
    }
}
