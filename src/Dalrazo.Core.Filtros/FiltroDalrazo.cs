/*
 * Parses a filter condition string into a tree of INodoFiltro nodes and offers two ways to use
 * that tree: printing it back as text and turning it into a LINQ expression. The constructor runs
 * the private recursive-descent Compilador once and keeps the root node. ToString walks the tree
 * with the private Impresor, and DameExpresion walks it with a fresh expression builder of the
 * caller's chosen type. Inside Compilador, Siguiente is the tokenizer: it moves a pointer through
 * the string and leaves the token kind in actual and its text in lexema. Every Compila method
 * reads these before calling Siguiente again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Text;

namespace Dalrazo.Filtros
{
    [DebuggerDisplay("{ToString()}")]
    public class FiltroDalrazo
    {
        private readonly INodoFiltro nodo;

        /// <summary>
        /// Parsing happens here, so a malformed condition throws from the constructor; null or
        /// empty text yields NodoFiltroNulo.Predeterminado.
        /// </summary>
        public FiltroDalrazo(String p_condicion)
        {
            var compilador = new Compilador();

            nodo = compilador.Compila(p_condicion);
        }

        public INodoFiltro Nodo => nodo;

        public override String ToString()
        {
            var impresor = new Impresor();

            nodo.Acepta(impresor);

            return impresor.Texto;
        }

        /// <summary>
        /// T must also implement IVisitanteNodoFiltro, or the cast before visiting throws
        /// InvalidCastException. A new T is built on each call, so the filter keeps no expression
        /// state between calls.
        /// </summary>
        public Expression DameExpresion<T>(Expression p_propiedad, Expression p_comparador, Boolean p_sensibleMayusculas, Func<String, Object>? p_conversor) where T : IExpresor, new()
        {
            var expresor = new T();

            expresor.Inicializa(p_propiedad, p_comparador, p_sensibleMayusculas, p_conversor);

            nodo.Acepta((IVisitanteNodoFiltro)expresor);

            return expresor.Expr;
        }

        private class Compilador
        {
            /// <summary>
            /// Maps operator token text to its enum value. Siguiente only produces these four
            /// strings as Operador tokens.
            /// </summary>
            private static readonly Dictionary<String, NodoFiltroOperador> operadores = new ()
                                                                                        {
                                                                                            {"<" , NodoFiltroOperador.Menor     },
                                                                                            {">" , NodoFiltroOperador.Mayor     },
                                                                                            {"<=", NodoFiltroOperador.MenorIgual},
                                                                                            {">=", NodoFiltroOperador.MayorIgual},
                                                                                        };
            /// <summary>
            /// Current token kind and text. They are set only by Siguiente and the literal readers,
            /// and read by the Compila methods.
            /// </summary>
            private Simbolo actual;
            private String lexema = String.Empty;

            /// <summary>
            /// Grammar: list := item (',' item)*; item := ['&lt;&gt;' | '--'] (operator literal |
            /// literal ['..' literal] | pattern). Commas chain left to right. If either side is a
            /// negation the pair is joined with Y, otherwise with O. For example "1,3..5" gives
            /// O(Literal 1, Rango 3..5), and "1,2,&lt;&gt;3" gives Y(O(1, 2), Distinto(3)).
            /// </summary>
            public unsafe INodoFiltro Compila(String p_filtro)
            {
                if (String.IsNullOrEmpty(p_filtro))
                {
                    return NodoFiltroNulo.Predeterminado;
                }

                // Pinning gives a pointer to the string's characters, which are followed by a '\0'
                // terminator; every tokenizer loop stops on that character.
                fixed (Char* pFiltro = p_filtro)
                {
                    Char* p = pFiltro;

                    // Primes actual with the first token before parsing starts.
                    Siguiente(ref p);
                    INodoFiltro filtro = CompilaDistinto(ref p);

                    while (actual == Simbolo.Coma)
                    {
                        Siguiente(ref p);
                        INodoFiltro segundo = CompilaDistinto(ref p);

                        if (filtro is NodoFiltroDistinto || segundo is NodoFiltroDistinto)
                        {
                            filtro = new NodoFiltroY(filtro, segundo);
                        }
                        else
                        {
                            filtro = new NodoFiltroO(filtro, segundo);
                        }
                    }

                    // A token that cannot continue the list is rejected here, for example the
                    // second '..' in "1..5..6".
                    if (actual != Simbolo.Fin)
                    {
                        throw new Exception($"Texto o carácter inesperado: '{lexema}'.");
                    }

                    return filtro;
                }
            }

            /// <summary>
            /// Only one leading negation token wraps the next item, so "&lt;&gt;&lt;&gt;1" fails in
            /// CompilaRango.
            /// </summary>
            private unsafe INodoFiltro CompilaDistinto(ref Char* p)
            {
                if (actual == Simbolo.Distinto)
                {
                    Siguiente(ref p);

                    return new NodoFiltroDistinto(CompilaRango(ref p));
                }
                else
                {
                    return CompilaRango(ref p);
                }
            }

            /// <summary>
            /// Dispatches on the current token: an operator starts a comparison, a literal is
            /// either a single value or the start of a range, and a pattern is taken as it is. A
            /// pattern cannot start or end a range, because only Literal tokens are accepted on
            /// either side of '..'.
            /// </summary>
            private unsafe INodoFiltro CompilaRango(ref Char* p)
            {
                switch (actual)
                {
                    case Simbolo.Operador:
                        return CompilaCondicion(ref p);

                    case Simbolo.Literal:
                        String desde = lexema;

                        Siguiente(ref p);

                        // No '..' follows the literal, so the token just read stays in actual for
                        // the caller.
                        if (actual != Simbolo.Rango)
                        {
                            return new NodoFiltroLiteral(desde);
                        }

                        Siguiente(ref p);

                        if (actual != Simbolo.Literal)
                        {
                            throw new Exception("Se esperaba un literal.");
                        }

                        String hasta = lexema;

                        Siguiente(ref p);

                        return new NodoFiltroRango(desde, hasta);

                    case Simbolo.Patron:
                        String texto = lexema;

                        Siguiente(ref p);

                        return new NodoFiltroPatron(texto);

                    // Reached when an item was expected but a comma, '..', the end of text or a
                    // second negation came instead, as in "1,,2" or "1,".
                    default:
                        throw new InvalidOperationException();
                }
            }

            private unsafe INodoFiltro CompilaCondicion(ref Char* p)
            {
                if (actual != Simbolo.Operador)
                {
                    throw new InvalidOperationException("Se esperaba un operador.");
                }

                String operador = lexema;

                Siguiente(ref p);

                // Only a plain literal may follow an operator, so a pattern such as "<a%" is
                // rejected.
                if (actual != Simbolo.Literal)
                {
                    throw new Exception($"Se esperaba un literal después de '{operador}'.");
                }

                String texto = lexema;

                Siguiente(ref p);

                return new NodoFiltroComparacion(operadores[operador], texto);
            }

            /// <summary>
            /// Reads one token starting at p and moves p past it. Every character up to and
            /// including a space counts as a blank.
            /// </summary>
            private unsafe void Siguiente(ref Char* p)
            {
                // Saltamos los blancos.

                while (*p != '\0' && *p <= ' ')
                {
                    p++;
                }

                lexema = "";

                switch (*p)
                {
                    case '\0':
                        actual = Simbolo.Fin;
                        break;

                    case ',':
                        actual = Simbolo.Coma;
                        lexema += *p;
                        p++;
                        break;

                    case '.':
                        // A single '.' is not a range, so text such as ".5" is read as a literal.
                        // Here p[1] is at most the terminator.
                        if (p[1] == '.')
                        {
                            actual = Simbolo.Rango;
                            lexema += "..";
                            p += 2;
                        }
                        else
                        {
                            DameLiteral(ref p);
                        }
                        break;

                    // '<' alone, '<=' and '<>' share this first character; '<>' is the negation
                    // token and the others are operators.
                    case '<':
                        lexema += *p;
                        p++;

                        switch (*p)
                        {
                            case '=':
                                actual = Simbolo.Operador;
                                lexema += *p;
                                p++;
                                break;

                            case '>':
                                actual = Simbolo.Distinto;
                                lexema += *p;
                                p++;
                                break;

                            default:
                                actual = Simbolo.Operador;
                                break;
                        }
                        break;

                    case '>':
                        actual = Simbolo.Operador;
                        lexema += *p;
                        p++;

                        if (*p == '=')
                        {
                            lexema += *p;
                            p++;
                        }
                        break;

                    // '--' is a second spelling of negation; a single '-' starts a literal such as
                    // "-5".
                    case '-':
                        if (p[1] == '-')
                        {
                            actual = Simbolo.Distinto;
                            lexema += "--";
                            p += 2;
                        }
                        else
                        {
                            DameLiteral(ref p);
                        }
                        break;

                    case '"':
                    case '\'':
                        DameLiteralDelimitado(ref p);
                        break;

                    default:
                        DameLiteral(ref p);
                        break;
                }
            }

            /// <summary>
            /// Quoting does not stop pattern detection: a '_' or '%' inside the quotes still turns
            /// the token into Patron. Example: 'O''Brien' yields O'Brien.
            /// </summary>
            private unsafe void DameLiteralDelimitado(ref Char* p)
            {
                // El literal está entre comillas simples o dobles, incluye espacios, comas, etc. Si las comillas están duplicadas se tratan como una comilla simple.

                actual = Simbolo.Literal;
                lexema = "";

                Char delimitador = *p;

                p++;

                // Loops until the end of text or a lone closing delimiter. A doubled delimiter
                // passes the test: the first of the pair is skipped and the second is kept.
                while (*p != '\0' && (*p != delimitador || (*p == delimitador && p[1] == delimitador)))
                {
                    if (*p == delimitador)
                    {
                        p++;
                    }
                    else if (*p == '_' || *p == '%')
                    {
                        actual = Simbolo.Patron;
                    }

                    lexema += *p;
                    p++;
                }

                // Reaching the terminator means the closing quote is missing.
                if (*p == '\0')
                {
                    throw new Exception($"Se esperaba delimitador '{delimitador}'.");
                }

                // Steps over the closing delimiter.
                p++;
            }

            /// <summary>
            /// Unlike the quoted form, this keeps blanks inside and after the text, so "ab ,c"
            /// yields the literal "ab ". The loop stops before '..' without consuming it and leaves
            /// it for the next Siguiente.
            /// </summary>
            private unsafe void DameLiteral(ref Char* p)
            {
                // El literal llega hasta que aparezca una coma, un rango o el fin de la lista.

                actual = Simbolo.Literal;
                lexema = "";

                while (*p != '\0' && *p != ',')
                {
                    if (*p == '.' && p[1] == '.')
                    {
                        break;
                    }

                    // A '_' or '%' anywhere in the text turns the whole token into a pattern.
                    if (*p == '_' || *p == '%')
                    {
                        actual = Simbolo.Patron;
                    }

                    lexema += *p;
                    p++;
                }
            }

            private enum Simbolo
            {
                Fin,
                Literal,
                Patron,
                Coma,
                Rango,
                Operador,
                Distinto
            }
        }

        /// <summary>
        /// Writes the tree back as text. Comparisons print as operator plus value, negation as
        /// "&lt;&gt;", list joins as " o " and " y ", and ranges as "desde -&gt; hasta". So
        /// "1,3..5" prints as "1 o 3 -&gt; 5", which differs from the input syntax.
        /// </summary>
        private class Impresor : IVisitanteNodoFiltro
        {
            /// <summary>
            /// Reverse of the parser's operator table.
            /// </summary>
            private static readonly Dictionary<NodoFiltroOperador, String> operadores = new ()
                                                                                        {
                                                                                            {NodoFiltroOperador.Menor     , "<" },
                                                                                            {NodoFiltroOperador.Mayor     , ">" },
                                                                                            {NodoFiltroOperador.MenorIgual, "<="},
                                                                                            {NodoFiltroOperador.MayorIgual, ">="},
                                                                                        };

            private readonly StringBuilder texto;

            public String Texto => texto.ToString();

            public Impresor()
            {
                texto = new StringBuilder();
            }

            public void Visita(NodoFiltroComparacion p_nodo)
            {
                String operador = operadores[p_nodo.Operador];

                texto.AppendFormat("{0}{1}", operador, p_nodo.Texto);
            }

            public void Visita(NodoFiltroDistinto p_nodo)
            {
                texto.Append("<>");
                p_nodo.Valor.Acepta(this);
            }

            public void Visita(NodoFiltroO p_nodo)
            {
                p_nodo.Primero.Acepta(this);

                texto.Append(" o ");

                p_nodo.Segundo.Acepta(this);
            }

            public void Visita(NodoFiltroY p_nodo)
            {
                p_nodo.Primero.Acepta(this);

                texto.Append(" y ");

                p_nodo.Segundo.Acepta(this);
            }

            public void Visita(NodoFiltroPatron p_nodo)
            {
                texto.Append(p_nodo.Texto);
            }

            public void Visita(NodoFiltroLiteral p_nodo)
            {
                texto.Append(p_nodo.Texto);
            }

            /// <summary>
            /// An empty filter prints as an empty string.
            /// </summary>
            public void Visita(NodoFiltroNulo p_nodo)
            {
            }

            public void Visita(NodoFiltroRango p_nodo)
            {
                texto.AppendFormat("{0} -> {1}", p_nodo.Desde, p_nodo.Hasta);
            }
        }
    }
}
