/*
 * xUnit tests that check how Condicion texts are parsed, printed back and turned into predicates
 * or expressions over a shared three-person array. They also cover Oracle-style LIKE patterns,
 * enum values, FiltroDalrazo printing, the JSON from LlamadasDalrazo and AplicaPaginacion. Each
 * filter test compares the comma-joined names that Nombres returns against an expected string, so
 * results are checked in array order.
 */
using System;
using System.Linq;
using Dalrazo.Filtros;
using Xunit;

namespace Dalrazo.Filtros.Tests
{
    public enum Estado { Activo, Baja }

    public class Persona
    {
        public String Nombre { get; set; }
        public Int32 Edad { get; set; }
        public Int32? Hijos { get; set; }
        public DateTime Alta { get; set; }
        public Estado Estado { get; set; }
        public Direccion Dir { get; set; }
        public Telefono[] Tels { get; set; }
    }

    public class Direccion
    {
        public String Ciudad { get; set; }
    }

    public class Telefono
    {
        public String Tipo { get; set; }
        public String Numero { get; set; }
    }

    public class FiltrosTests
    {
        /// <summary>
        /// Ana and Marta have a "fijo" phone and Luis only a "movil" one, and Luis has null Hijos,
        /// so the cases below can tell these apart.
        /// </summary>
        private static readonly Persona[] personas =
        {
            new Persona { Nombre = "Ana", Edad = 31, Hijos = 2, Alta = new DateTime(2020, 1, 15), Estado = Estado.Activo, Dir = new Direccion { Ciudad = "Madrid" },
                          Tels = new[] { new Telefono { Tipo = "fijo", Numero = "910" } } },
            new Persona { Nombre = "Luis", Edad = 22, Hijos = null, Alta = new DateTime(2023, 6, 1), Estado = Estado.Baja, Dir = new Direccion { Ciudad = "Sevilla" },
                          Tels = new[] { new Telefono { Tipo = "movil", Numero = "950" } } },
            new Persona { Nombre = "Marta", Edad = 45, Hijos = 0, Alta = new DateTime(2019, 3, 10), Estado = Estado.Activo, Dir = new Direccion { Ciudad = "Bilbao" },
                          Tels = new[] { new Telefono { Tipo = "movil", Numero = "611" }, new Telefono { Tipo = "fijo", Numero = "944" } } },
        };

        /// <summary>
        /// Extra people are added after the shared array and keep their order; when nothing
        /// matches, the result is the empty string.
        /// </summary>
        private static String Nombres(Func<Persona, Boolean> p_predicado, params Persona[] p_extra)
            => String.Join(",", personas.Concat(p_extra).Where(p_predicado).Select(p => p.Nombre));

        [Fact]
        public void CreaYToString()
        {
            // Values written without options pick up 'exacta' and 'sensible' when printed, and a
            // given option such as no_sensible is kept.
            String v_texto = Condicion.Crea("(Nombre:'Ana',Edad:'>25'),(Dir/Ciudad:'Madrid'),(Tels[(Tipo:'fijo')]/Numero:('9',no_sensible))").ToString();

            Assert.Equal("(Nombre:('Ana','exacta','sensible'),Edad:('>25','exacta','sensible')),(Dir/Ciudad:('Madrid','exacta','sensible')),"
                       + "(Tels[(Tipo:('fijo','exacta','sensible'))]/Numero:('9','exacta','no_sensible'))", v_texto);
            // The printed form parses back to the same text.
            Assert.Equal(v_texto, Condicion.Crea(v_texto).ToString());
        }

        [Theory]
        [InlineData("(Nombre:'Ana'")]
        [InlineData("(Nombre'Ana')")]
        [InlineData("(:'Ana')")]
        [InlineData("(Nombre:('Ana',raro))")]
        public void CreaMalFormadaLanzaCondicionException(String p_texto)
        {
            Assert.Throws<CondicionException>(() => Condicion.Crea(p_texto));
        }

        /// <summary>
        /// Worked cases: '20..31' keeps Ana (31) and Luis (22), so both ends count; '--22,--45'
        /// leaves only Ana; 'Hijos:0' skips Luis's null; 'MARTA' without no_sensible matches
        /// nobody.
        /// </summary>
        [Theory]
        [InlineData("(Nombre:'Ana')", "Ana")]
        [InlineData("(Edad:'>25')", "Ana,Marta")]
        [InlineData("(Edad:'20..31')", "Ana,Luis")]
        [InlineData("(Edad:'<>22')", "Ana,Marta")]
        [InlineData("(Edad:'--22,--45')", "Ana")]
        [InlineData("(Nombre:'Ana,Luis')", "Ana,Luis")]
        [InlineData("(Edad:'>25',Dir/Ciudad:'Bilbao')", "Marta")]
        [InlineData("(Nombre:'Luis'),(Edad:'>=45')", "Luis,Marta")]
        [InlineData("(Tels[(Tipo:'fijo')]/Numero:'>900')", "Ana,Marta")]
        [InlineData("(Nombre:('MARTA',no_sensible))", "Marta")]
        [InlineData("(Nombre:'MARTA')", "")]
        [InlineData("(Hijos:'0')", "Marta")]
        [InlineData("(Alta:'>2020-01-01')", "Ana,Luis")]
        public void DamePredicadoFiltra(String p_texto, String p_esperados)
        {
            Assert.Equal(p_esperados, Nombres(Condicion.Crea(p_texto).DamePredicado<Persona>()));
        }

        [Fact]
        public void DameExpresionSirveParaIQueryable()
        {
            var v_expresion = Condicion.Crea("(Edad:'<30')").Para<Persona>().DameExpresion();

            // Only Luis (22) is under 30, and the expression also works with IQueryable.Where.
            Assert.Equal(new[] { "Luis" }, personas.AsQueryable().Where(v_expresion).Select(p => p.Nombre).ToArray());
        }

        /// <summary>
        /// The extra person with a null name matches no pattern, not even '%'. 'a%' fails because
        /// the match is case-sensitive, '_is' fails because '_' takes exactly one character, and
        /// 'M.%' fails because '.' only matches itself.
        /// </summary>
        [Theory]
        [InlineData("A%", "Ana")]
        [InlineData("%a", "Ana,Marta")]
        [InlineData("_uis", "Luis")]
        [InlineData("_is", "")]
        [InlineData("a%", "")]
        [InlineData("M.%", "")]
        [InlineData("%", "Ana,Luis,Marta")]
        public void PatronesComoLikeDeOracle(String p_patron, String p_esperados)
        {
            // La persona sin nombre no coincide con ningún patrón.
            Assert.Equal(p_esperados, Nombres(Condicion.Crea($"(Nombre:'{p_patron}')").DamePredicado<Persona>(), new Persona()));
        }

        [Fact]
        public void FiltrarPorEnum()
        {
            // Enum names match without regard to case, and an unknown name throws
            // ArgumentException by the time the predicate is built.
            Assert.Equal("Luis", Nombres(Condicion.Crea("(Estado:'Baja')").DamePredicado<Persona>()));
            Assert.Equal("Ana,Marta", Nombres(Condicion.Crea("(Estado:'activo')").DamePredicado<Persona>()));
            Assert.Equal("Ana,Marta", Nombres(Condicion.Crea("(Estado:'<>Baja')").DamePredicado<Persona>()));
            Assert.Throws<ArgumentException>(() => Condicion.Crea("(Estado:'Otro')").DamePredicado<Persona>());
        }

        [Fact]
        public void FiltroDalrazoCompilaEImprime()
        {
            // The exclusion is joined with "y" and the other parts with "o", and '..' is printed
            // as "->".
            Assert.Equal("<>5 y 10 -> 20 o >=3 o a%", new FiltroDalrazo("<>5,10..20,>=3,a%").ToString());
            Assert.Equal("Se esperaba un literal después de '>'.", Assert.Throws<Exception>(() => new FiltroDalrazo(">")).Message);
        }

        [Fact]
        public void OpcionesListadoEscribeJson()
        {
            // no_sensible becomes SEN_MAYUS false, and each Ordenacion tuple gives a field and a
            // descending flag; page 0 and size 0 are written as null.
            String v_json = LlamadasDalrazo.OpcionesListado(Condicion.Crea("(Nombre:('ana',no_sensible))"), new Ordenacion(("Edad", true), ("Nombre", false)), 0, 0);

            Assert.Equal("{\"P_PAGINA\":null,\"P_ELEMENTOS\":null,\"P_CONDICION\":[{\"Nombre\":{\"BUSQUEDA\":\"ana\",\"COINCIDENCIA\":\"EXACTA\",\"SEN_MAYUS\":false}}],"
                       + "\"P_ORDEN\":[{\"CAMPO\":\"Edad\",\"DESCENDENTE\":true},{\"CAMPO\":\"Nombre\",\"DESCENDENTE\":false}]}", v_json);
            // A null condition and a null order are written as null, while page 2 and size 10 are
            // kept.
            Assert.Equal("{\"P_PAGINA\":2,\"P_ELEMENTOS\":10,\"P_CONDICION\":null,\"P_ORDEN\":null}", LlamadasDalrazo.OpcionesCarga(null, null, 2, 10));
        }

        [Fact]
        public void AplicaPaginacionDevuelveLaPagina()
        {
            // Pages count from 1: page 2 of size 3 skips 3 items and returns 4, 5, 6, and a null
            // size returns everything.
            Assert.Equal(new[] { 4, 5, 6 }, Enumerable.Range(1, 10).AplicaPaginacion(2, 3));
            Assert.Equal(Enumerable.Range(1, 10), Enumerable.Range(1, 10).AplicaPaginacion(2, null));
        }
    }
}
