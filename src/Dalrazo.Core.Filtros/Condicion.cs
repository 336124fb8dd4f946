/*
 * Builds a LINQ expression tree that tests an object against a filter in disjunctive normal form:
 * the Terminos are joined with OR, and the Factores (selector and criterion pairs) inside each
 * term are joined with AND. DameExpresion walks the terms and factors and calls GeneraComparacion
 * for each factor. GeneraComparacion reads a property, casting first if needed, and then takes one
 * of three paths: it recurses into a sub-selector, wraps a collection test in Where and Any, or
 * hands the value to FiltroDalrazo with a comparer and a string converter chosen by the value's
 * type. DamePredicado compiles the resulting tree into a delegate. The two static dictionaries are
 * lookup tables shared by all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;

namespace Dalrazo.Filtros {
    public class Condicion<TObjeto> {
        /// <summary>
        /// Each element is one OR branch of the filter, and each of its Factores pairs a selector
        /// with the criterion to test.
        /// </summary>
        public Termino[] Terminos { get; private set; }

        /// <summary>
        /// The array reference is stored as given, so later changes to its elements change every
        /// expression built afterwards.
        /// </summary>
        public Condicion(Termino[] p_terminos) {
            Terminos = p_terminos;
        }

        /// <summary>
        /// Uses Expresor as the default expression builder and TObjeto as the cast target.
        /// </summary>
        public Func<TObjeto, bool> DamePredicado()
            => DamePredicado<Expresor>();

        public Func<TObjeto, bool> DamePredicado<TExpresor>()
            where TExpresor : IExpresor, new()
            => DamePredicado<TExpresor>(typeof(TObjeto));

        /// <summary>
        /// Every call builds and compiles a new tree, so callers that reuse a predicate should keep
        /// the delegate.
        /// </summary>
        public Func<TObjeto, bool> DamePredicado<TExpresor>(Type p_tipoCast)
            where TExpresor : IExpresor, new()
            => DameExpresion<TExpresor>(p_tipoCast).Compile();

        public Expression<Func<TObjeto, bool>> DameExpresion()
            => DameExpresion<Expresor>();

        public Expression<Func<TObjeto, bool>> DameExpresion<TExpresor>()
            where TExpresor : IExpresor, new()
            => DameExpresion<TExpresor>(typeof(TObjeto));

        public Expression<Func<TObjeto, bool>> DameExpresion<TExpresor>(Type p_tipoCast)
            where TExpresor : IExpresor, new() {
            // All factors share this single parameter, so every comparison in the OR of ANDs reads
            // the same object.
            ParameterExpression v_parametroInstancia = Expression.Parameter(typeof(TObjeto));
            return Expression.Lambda<Func<TObjeto, bool>>(
                GeneraO(
                    Terminos.Select(
                        p_termino
                            => GeneraY(
                                p_termino.Factores.Select(
                                    p_factor
                                        => GeneraComparacion<TExpresor>(
                                            p_tipoCast,
                                            v_parametroInstancia,
                                            p_factor.Item1, p_factor.Item2
                                        )
                                )
                            )
                    )
                ),
                v_parametroInstancia
            );
        }

        /// <summary>
        /// The result is a boolean expression on p_instancia. Nested selectors recurse through this
        /// method, and each level reads one more property.
        /// </summary>
        internal static Expression GeneraComparacion<TExpresor>(Type p_tipoCast, Expression p_instancia, Selector p_filtro, Criterio p_criterio)
            where TExpresor : IExpresor, new() {
            Expression v_valorDePropiedad = p_instancia;

            // The property may be declared on p_tipoCast but not on the parameter's static type,
            // so the instance is converted before Expression.Property looks the property up by
            // name.
            if(v_valorDePropiedad.Type!=p_tipoCast) {
                // hay que hacer un cast a un tipo adecuado
                v_valorDePropiedad = Expression.Convert(v_valorDePropiedad, p_tipoCast);
            }

            // sacamos el valor del campo para comparar más tarde con el criterio
            v_valorDePropiedad = Expression.Property(v_valorDePropiedad, p_filtro.Filtro);

            // The collection path reads the property type as an array, because GetElementType is
            // what supplies the element type used by Where and Any.
            if(p_filtro.Condicion!=null) {
                // es una lista de matches. Filtramos la lista
                // En lugar de comparar, las comparaciones quedan envueltas en un .Any para
                //      que ALGÚN miembro de la lista coincida con la condición
                Type v_tipoBase = v_valorDePropiedad.Type.GetElementType();
                // The inner condition gets its own parameter so that its comparisons run on each
                // element rather than on the outer instance.
                var v_parametroWhere = Expression.Parameter(v_tipoBase);
                // The inner filter is built with the same OR-of-ANDs recursion, with the element
                // type as cast target.
                var v_where = GeneraO(
                    p_filtro.Condicion.Terminos.Select(
                        p_termino
                            => GeneraY(
                                p_termino.Factores.Select(
                                    p_factor
                                        => GeneraComparacion<TExpresor>(
                                            v_tipoBase,
                                            v_parametroWhere,
                                            p_factor.Item1, p_factor.Item2
                                        )
                                )
                            )
                    )
                );
                if(!v_where.Equals(Expression.Constant(true))) {
                    // añadimos el filtro
                    LambdaExpression v_filtroWhere = Expression.Lambda(v_where, v_parametroWhere);
                    v_valorDePropiedad = Expression.Call(typeof(Enumerable), "Where", new Type[] { v_tipoBase }, v_valorDePropiedad, v_filtroWhere);
                }

                // la instancia para las comparaciones es nueva, pero es de la misma base de enumerable
                var v_parametroComparaciones = Expression.Parameter(v_tipoBase);
                // The criterion is applied to each element through the Subselector, so for example
                // a list of lines whose Subselector is Precio becomes lineas.Any(l =>
                // compare(l.Precio)).
                var v_filtro = Expression.Lambda(
                    GeneraComparacion<TExpresor>(
                        v_tipoBase,
                        v_parametroComparaciones,
                        p_filtro.Subselector, p_criterio
                    ),
                    v_parametroComparaciones
                );
                // Any returns false on an empty sequence, so an object with an empty list, or with
                // no elements left after Where, does not match this factor.
                v_valorDePropiedad = Expression.Call(typeof(Enumerable), "Any", new Type[] { v_tipoBase }, v_valorDePropiedad, v_filtro);
            } else if(p_filtro.Subselector!=null) {
                // The sub-property is read from the value just obtained, and its own type is
                // passed as cast target, so no conversion is inserted at that level.
                v_valorDePropiedad = GeneraComparacion<TExpresor>(v_valorDePropiedad.Type, v_valorDePropiedad, p_filtro.Subselector, p_criterio);
            } else {
                // creamos un comparador adecuado para el valor de la propiedad
                Expression v_comparador = GeneraComparador(p_criterio, v_valorDePropiedad);

                // sacamos el conversor para el valor de la propiedad
                Func<string, object> v_conversor = DameConversor(v_valorDePropiedad.Type);

                // The leaf comparison is delegated here: FiltroDalrazo gets the property value,
                // the comparer, the case-sensitivity flag and a converter that turns the search
                // text into the property's type.
                var v_coincidencia = new FiltroDalrazo(p_criterio.Busqueda);
                v_valorDePropiedad = v_coincidencia.DameExpresion<TExpresor>(
                    v_valorDePropiedad,
                    v_comparador,
                    p_criterio.SensibleMayusculas,
                    v_conversor
                );
            }
            return v_valorDePropiedad;
        }

        /// <summary>
        /// Strings get a current-culture comparer that follows the case-sensitivity flag. Enums get
        /// Comparer&lt;T&gt;.Default through reflection, because an enum type cannot be listed
        /// ahead of time. Every other type must be a key of comparadores, since the dictionary
        /// indexer throws KeyNotFoundException for any type it does not hold.
        /// </summary>
        private static Expression GeneraComparador(Criterio p_criterio, Expression p_valorDePropiedad) {
            Expression v_comparador;
            if(p_valorDePropiedad.Type==typeof(string)) {
                v_comparador = Expression.Constant(p_criterio.SensibleMayusculas ? StringComparer.CurrentCulture : StringComparer.CurrentCultureIgnoreCase);
            } else if(p_valorDePropiedad.Type.IsEnum) {
                v_comparador = Expression.Constant(typeof(Comparer<>).MakeGenericType(p_valorDePropiedad.Type).GetProperty("Default").GetValue(null));
            } else {
                v_comparador = Expression.Constant(comparadores[p_valorDePropiedad.Type]);
            }

            return v_comparador;
        }

        /// <summary>
        /// An empty sequence gives constant true, so a term with no factors matches everything.
        /// Otherwise the fold is left-nested: [a, b, c] becomes (a AndAlso b) AndAlso c, which
        /// short-circuits from the left.
        /// </summary>
        internal static Expression GeneraY(IEnumerable<Expression> p_expresiones) {
            if(!p_expresiones.Any()) return Expression.Constant(true);
            return p_expresiones.Aggregate((a,b) => Expression.AndAlso(a, b));
        }

        /// <summary>
        /// An empty sequence also gives true here rather than false, so a condition with no terms
        /// accepts every object. [a, b, c] becomes (a OrElse b) OrElse c.
        /// </summary>
        internal static Expression GeneraO(IEnumerable<Expression> p_expresiones) {
            if(!p_expresiones.Any()) return Expression.Constant(true);
            return p_expresiones.Aggregate((a,b) => Expression.OrElse(a, b));
        }

        /// <summary>
        /// Numbers and dates are parsed with the invariant culture, so "3.5" becomes 3.5 whatever
        /// the current culture is. For nullable types an empty or null string maps to zero, false,
        /// '\0' or default(DateTime) rather than to null. The non-nullable char converter takes the
        /// first character and throws on an empty string.
        /// </summary>
        static readonly Dictionary<Type,Func<string,object>> conversores
            = new Dictionary<Type, Func<string, object>>
        {
            { typeof(string),   p_busqueda=>p_busqueda },

            { typeof(char),     p_busqueda=>p_busqueda[0] },
            { typeof(char?),    p_busqueda=>string.IsNullOrEmpty(p_busqueda)?'\0':p_busqueda[0] },

            { typeof(bool),     p_busqueda=>bool.Parse(p_busqueda) },
            { typeof(bool?),    p_busqueda=>string.IsNullOrEmpty(p_busqueda)?false:bool.Parse(p_busqueda) },

            { typeof(byte),     p_busqueda=>byte.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },
            { typeof(byte?),    p_busqueda=>string.IsNullOrEmpty(p_busqueda)?(byte)0:byte.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },

            { typeof(sbyte),    p_busqueda=>sbyte.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },
            { typeof(sbyte?),   p_busqueda=>string.IsNullOrEmpty(p_busqueda)?(sbyte)0:sbyte.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },

            { typeof(short),    p_busqueda=>short.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },
            { typeof(short?),   p_busqueda=>string.IsNullOrEmpty(p_busqueda)?(short)0:short.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },

            { typeof(ushort),   p_busqueda=>ushort.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },
            { typeof(ushort?),  p_busqueda=>string.IsNullOrEmpty(p_busqueda)?(ushort)0:ushort.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },

            { typeof(int),      p_busqueda=>int.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },
            { typeof(int?),     p_busqueda=>string.IsNullOrEmpty(p_busqueda)?0:int.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },

            { typeof(uint),     p_busqueda=>uint.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },
            { typeof(uint?),    p_busqueda=>string.IsNullOrEmpty(p_busqueda)?(uint)0:uint.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },

            { typeof(long),     p_busqueda=>long.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },
            { typeof(long?),    p_busqueda=>string.IsNullOrEmpty(p_busqueda)?(long)0:long.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },

            { typeof(ulong),    p_busqueda=>ulong.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },
            { typeof(ulong?),   p_busqueda=>string.IsNullOrEmpty(p_busqueda)?(ulong)0:ulong.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },

            { typeof(float),    p_busqueda=>float.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },
            { typeof(float?),   p_busqueda=>string.IsNullOrEmpty(p_busqueda)?(float)0:float.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },

            { typeof(double),   p_busqueda=>double.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },
            { typeof(double?),  p_busqueda=>string.IsNullOrEmpty(p_busqueda)?0D:double.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },

            { typeof(decimal),  p_busqueda=>decimal.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },
            { typeof(decimal?), p_busqueda=>string.IsNullOrEmpty(p_busqueda)?decimal.Zero:decimal.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },

            { typeof(DateTime),     p_busqueda=>DateTime.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },
            { typeof(DateTime?),    p_busqueda=>string.IsNullOrEmpty(p_busqueda)?default(DateTime):DateTime.Parse(p_busqueda, System.Globalization.CultureInfo.InvariantCulture) },
        };

        /// <summary>
        /// Boxed non-generic comparers are kept per type so that one constant can be embedded in
        /// the tree. Strings and enums are absent because GeneraComparador handles them before this
        /// lookup.
        /// </summary>
        private static readonly Dictionary<Type,IComparer> comparadores
            = new Dictionary<Type, IComparer>{
            {typeof(bool),        Comparer<bool>.Default },
            {typeof(bool?),       Comparer<bool?>.Default },

            {typeof(char),        Comparer<char>.Default },
            {typeof(char?),       Comparer<char?>.Default },

            {typeof(byte),        Comparer<byte>.Default },
            {typeof(byte?),       Comparer<byte?>.Default },

            {typeof(sbyte),       Comparer<sbyte>.Default },
            {typeof(sbyte?),      Comparer<sbyte?>.Default },

            {typeof(short),       Comparer<short>.Default },
            {typeof(short?),      Comparer<short?>.Default },

            {typeof(ushort),      Comparer<ushort>.Default },
            {typeof(ushort?),     Comparer<ushort?>.Default },

            {typeof(int),         Comparer<int>.Default },
            {typeof(int?),        Comparer<int?>.Default },

            {typeof(uint),        Comparer<uint>.Default },
            {typeof(uint?),       Comparer<uint?>.Default },

            {typeof(long),        Comparer<long>.Default },
            {typeof(long?),       Comparer<long?>.Default },

            {typeof(ulong),       Comparer<ulong>.Default },
            {typeof(ulong?),      Comparer<ulong?>.Default },

            {typeof(float),       Comparer<float>.Default },
            {typeof(float?),      Comparer<float?>.Default },

            {typeof(double),      Comparer<double>.Default },
            {typeof(double?),     Comparer<double?>.Default },

            {typeof(decimal),     Comparer<decimal>.Default },
            {typeof(decimal?),    Comparer<decimal?>.Default },

            {typeof(DateTime),    Comparer<DateTime>.Default },
            {typeof(DateTime?),   Comparer<DateTime?>.Default },
        };

        /// <summary>
        /// The lookup tries the fixed table first and the enum case second. The enum lambda
        /// captures the type, so each call for an enum returns a new delegate.
        /// </summary>
        private static Func<string, object> DameConversor(Type type) {
            if(conversores.TryGetValue(type, out Func<string, object> v_conversor)) {
                return v_conversor;
            }

            if(type.IsEnum) {
                // es un enum
                return p_busqueda=>Dalrazo.Utilidades.Enumeradores.MapeaEnum(p_busqueda, type);
            }

            // A property type that is neither in conversores nor an enum, such as Guid, stops
            // expression building here.
            throw new NotSupportedException();
        }
    }
}
