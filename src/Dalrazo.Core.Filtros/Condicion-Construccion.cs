/*
 * Parses a textual filter into a Condicion made of terms, each a list of selector/criterion pairs,
 * and writes it back as text. Crea pins the string and walks a char pointer through it, using the
 * pinned string's terminating '\0' to stop every scan. Each private reader takes the pointer by
 * ref and leaves it just past what it consumed, so the caller continues from there. Bracketed
 * sub-conditions are parsed by calling Crea again on their inner text, and the predicate and
 * expression methods hand the terms to Condicion<TObjeto>.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Dalrazo.Filtros {
    public class Condicion {
        /// <summary>
        /// Terms as parsed, empty for null or empty input; the constructor keeps the given array
        /// without copying it.
        /// </summary>
        public Termino[] Terminos { get; private set; }

        public Condicion()
            :this(Array.Empty<Termino>()){
        }

        public Condicion(Termino[] p_terminos) {
            Terminos = p_terminos;
        }

        /// <summary>
        /// Input starting with '(' is read as parenthesized terms separated by commas, e.g.
        /// "(nombre:'Ana'),(edad:'30')" gives two terms of one factor each. Any other input becomes
        /// one term whose text (only the quoted part if it opens with a quote) is an exact,
        /// case-sensitive value with no selector.
        /// </summary>
        public static Condicion Crea(string p_condicion) {
            if(string.IsNullOrEmpty(p_condicion)) return new Condicion();

            var v_terminos = new List<Termino>();
            unsafe {
                fixed(char* v_inicio=p_condicion) {
                    char* p=v_inicio;
                    if(*p=='(') {
                        v_terminos.Add(DameTermino(ref p));
                        while(*p==',') {
                            p++;
                            v_terminos.Add(DameTermino(ref p));
                        }
                    } else {
                        string texto = DameTexto(ref p);
                        v_terminos.Add(new Termino(texto));
                    }
                }
            }

            return new Condicion(v_terminos.ToArray());
        }

        /// <summary>
        /// Passes the same Terminos array to the typed condition that builds predicates and
        /// expressions.
        /// </summary>
        public Condicion<TObjeto> Para<TObjeto>() {
            return new Condicion<TObjeto>(Terminos);
        }

        /// <summary>
        /// Overloads without a TExpresor use Expresor, those without p_tipoCast use
        /// typeof(TObjeto), and each ends in Condicion&lt;TObjeto&gt;.
        /// </summary>
        public Func<TObjeto, bool> DamePredicado<TObjeto>() 
            => DamePredicado<TObjeto,Expresor>();

        public Func<TObjeto, bool> DamePredicado<TObjeto, TExpresor>() 
            where TExpresor : IExpresor, new() 
            => DamePredicado<TObjeto,TExpresor>(typeof(TObjeto));

        public Func<TObjeto, bool> DamePredicado<TObjeto, TExpresor>(Type p_tipoCast) 
            where TExpresor : IExpresor, new() 
            => Para<TObjeto>().DamePredicado<TExpresor>(p_tipoCast);

        public System.Linq.Expressions.Expression<Func<TObjeto, bool>> DameExpresion<TObjeto>()
            => DameExpresion<TObjeto,Expresor>();

        public System.Linq.Expressions.Expression<Func<TObjeto, bool>> DameExpresion<TObjeto, TExpresor>()
            where TExpresor : IExpresor, new()
            => DameExpresion<TObjeto,TExpresor>(typeof(TObjeto));

        public System.Linq.Expressions.Expression<Func<TObjeto, bool>> DameExpresion<TObjeto, TExpresor>(Type p_tipoCast)
            where TExpresor : IExpresor, new()
            => Para<TObjeto>().DameExpresion<TExpresor>(p_tipoCast);

        /// <summary>
        /// Reads '(' factor {',' factor} ')' and leaves p after the ')'. An unquoted value runs to
        /// the end of the input, so values inside a term must be quoted or the closing ')' is never
        /// found and this throws.
        /// </summary>
        private static unsafe Termino DameTermino(ref char* p) {
            if(*p!='(') throw new CondicionException("Se esperaba '(' para iniciar un nuevo criterio.");

            ++p;
            var v_factores = new List<(Selector, Criterio)>();
            (Selector p_filtro, Criterio p_criterio) v_factor = DameFactor(ref p);
            v_factores.Add(v_factor);
            while(*p==',') {
                ++p;
                v_factor = DameFactor(ref p);
                v_factores.Add(v_factor);
            }
            if(*p!=')') throw new CondicionException("Se esperaba ')' después del último criterio.");
            ++p;
            return new Termino(v_factores);
        }

        /// <summary>
        /// Reads path ':' value and returns the head of the path. E.g.
        /// "cliente[(activo:'si')]/nombre:'Ana'" gives selector cliente carrying the parsed inner
        /// condition, subselector nombre, and criterion Ana, exact and case-sensitive.
        /// </summary>
        private static unsafe (Selector,Criterio) DameFactor(ref char* p) {
            string v_filtro = DameNombre(ref p);
            if(string.IsNullOrEmpty(v_filtro)) throw new CondicionException($"Se esperaba un filtro.");

            Condicion v_condicion = DameCondicion(ref p);
            // A bracketed condition must be followed by '/', so the last name of the path, just
            // before ':', cannot carry one.
            if(v_condicion!=null && *p!='/') throw new CondicionException($"Se esperaba '/' despues de ']'");

            Selector v_selector = new Selector(v_filtro, v_condicion);
            Selector v_primerSelector = v_selector;

            while(*p=='/') { // hay un subfiltro
                ++p;
                v_filtro = DameNombre(ref p);
                if(string.IsNullOrEmpty(v_filtro)) throw new CondicionException($"Se esperaba un filtro.");
                
                v_condicion = DameCondicion(ref p);
                if(v_condicion!=null && *p!='/') throw new CondicionException($"Se esperaba '/' despues de ']'");

                v_selector.Subselector = new Selector(v_filtro, v_condicion);
                v_selector = v_selector.Subselector;
            } 

            if(*p!=':')
                throw new CondicionException($"Se esperaba ':' después del nombre del filtro ('{v_filtro}')."); 

            ++p;

            string v_criterio;
            // Defaults when no options follow: exact match, case-sensitive.
            TipoCoincidencia v_coincidencia = TipoCoincidencia.Exacta;
            bool v_sensibleMayusculas = true;

            // The value must be quoted, or it swallows the rest of the input. Each later option
            // overwrites the earlier one of its group, so ('x','patron','exacta') ends as Exacta.
            if(*p=='(') {
                // múltiples criterios
                p++; // saltar el '('

                // el primer criterio es el del valor
                v_criterio = DameTexto(ref p);

                while(*p==',') {
                    // El resto pueden ser 'exacta', 'patron', 'condicion', 'sensible' o 'no_sensible'
                    p++; // saltar el ','
                    var v_nombreCriterio = DameNombre(ref p);
                    if(string.Equals(v_nombreCriterio, "exacta")) {
                        v_coincidencia = TipoCoincidencia.Exacta;
                    } else if(string.Equals(v_nombreCriterio, "patron")) {
                        v_coincidencia = TipoCoincidencia.Patron;
                    } else if(string.Equals(v_nombreCriterio, "condicion")) {
                        v_coincidencia = TipoCoincidencia.Condicion;
                    } else if(string.Equals(v_nombreCriterio, "sensible")) {
                        v_sensibleMayusculas = true;
                    } else if(string.Equals(v_nombreCriterio, "no_sensible")) {
                        v_sensibleMayusculas = false;
                    } else {
                        throw new CondicionException($"Se esperaba 'exacta', 'patron', 'condicion', 'sensible' o 'no_sensible', pero se obtuvo '{v_nombreCriterio}'.");
                    }
                }

                if(*p!=')') throw new CondicionException($"Se esperaba ')' en el criterio {v_filtro}.");
                p++; // saltar el ')'
            } else {
                v_criterio = DameTexto(ref p);
            }
            return (v_primerSelector, new Criterio(v_criterio, v_coincidencia, v_sensibleMayusculas));
        }

        /// <summary>
        /// Writes every factor in the explicit form name:('value','match','case'), always listing
        /// both options, with the path rendered by Selector.ToString.
        /// </summary>
        public override string ToString()
            => string.Join(",",Terminos.Select(t=>"("+string.Join(",",t.Factores.Select(f=>{
                string coincidencia = "exacta";
                string caseSensitive = f.Item2.SensibleMayusculas?"sensible":"no_sensible";
                switch(f.Item2.Coincidencia) {
                    case TipoCoincidencia.Patron:   coincidencia = "patron";    break;
                    case TipoCoincidencia.Condicion:   coincidencia = "condicion";    break;
                }
                
                return $"{f.Item1}:('{f.Item2.Busqueda}','{coincidencia}','{caseSensitive}')";
            }))+")"));
        
        /// <summary>
        /// Returns a quoted name of any characters, or a bare name starting with a letter followed
        /// by letters, digits, '_', '.', '\\' or '-'. Otherwise it returns "" without moving p,
        /// which callers reject.
        /// </summary>
        private static unsafe string DameNombre(ref char* p) {
            var builder = new StringBuilder();
            if(*p=='\'') {
                // hay nombre
                ++p;
                while(*p!='\0' && *p!='\'') {
                    builder.Append(*p);
                    ++p;
                }
                if(*p!='\'') throw new CondicionException($"Se esperaba ''' como final del nombre delimitado '{builder}'.");
                ++p;
            } else if(Char.IsLetter(*p)) {
                builder.Append(*p);
                ++p;
                while(Char.IsLetterOrDigit(*p) || *p=='_' || *p=='.' || *p=='\\' || *p=='-') {
                    builder.Append(*p);
                    ++p;
                }
            }
            return builder.ToString();
        }
        /// <summary>
        /// Unquoted text takes everything to the end of the input, including any ',' or ')'.
        /// </summary>
        private static unsafe string DameTexto(ref char* p) {
            var builder = new StringBuilder();
            if(*p=='\'') {
                // hay nombre
                ++p;
                while(*p != '\0' && *p != '\'') {
                    builder.Append(*p);
                    ++p;
                }
                if(*p != '\'') throw new CondicionException($"Se esperaba \"'\" al final de un texto delimitado.");
                ++p;
            } else {
                while(*p != '\0') {
                    builder.Append(*p);
                    ++p;
                }
            }
            return builder.ToString();
        }
        /// <summary>
        /// Returns null without moving p when there is no '['. Text up to the first ']' goes to
        /// Crea, so an inner condition cannot hold its own brackets, and [] yields an empty
        /// Condicion.
        /// </summary>
        private static unsafe Condicion DameCondicion(ref char* p) {
            if(*p!='[') return null;
            p++;
            var builder = new StringBuilder();
            while(*p != '\0' && *p != ']') {
                builder.Append(*p);
                ++p;
            }
            if(*p != ']') throw new CondicionException($"Se esperaba \"]\" al final de una condicion delimitada.");
            ++p;
            return Crea(builder.ToString());
        }
    }
}
