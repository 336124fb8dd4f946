/*
 * Turns a Condicion into JSON and only writes it, since Read throws NotSupportedException. Write
 * emits an array with one object per term. Each factor of a term becomes a property named by its
 * selector's ToString, and holds an object with the search text, the match kind as an upper-case
 * word and the case-sensitivity flag. Predeterminado is one shared instance to register in
 * serializer options.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalrazo.Filtros
{
    public class ConversorDeCondicion : JsonConverter<Condicion>
    {
        public override Condicion Read(ref Utf8JsonReader p_lector, Type p_tipoOrigen, JsonSerializerOptions p_opciones)
        {
            throw new NotSupportedException();
        }

        public override void Write(Utf8JsonWriter p_escritor, Condicion p_condicion, JsonSerializerOptions p_opciones)
        {
            p_escritor.WriteStartArray();

            foreach (Termino termino in p_condicion.Terminos)
            {
                p_escritor.WriteStartObject();

                foreach ((Selector selector, Criterio criterio) in termino.Factores)
                {
                    p_escritor.WritePropertyName(selector.ToString());
                    p_escritor.WriteStartObject();
                    p_escritor.WritePropertyName("BUSQUEDA");
                    p_escritor.WriteStringValue(criterio.Busqueda);
                    p_escritor.WritePropertyName("COINCIDENCIA");
                    // Maps the match kind to its wire word, and any other enum value throws after
                    // this factor's opening brace is already written. Example: Exacta with search
                    // "a" and no case sensitivity gives
                    // {"BUSQUEDA":"a","COINCIDENCIA":"EXACTA","SEN_MAYUS":false}.
                    string coincidencia = criterio.Coincidencia switch
                    {
                        TipoCoincidencia.Patron    => "PATRON",
                        TipoCoincidencia.Exacta    => "EXACTA",
                        TipoCoincidencia.Condicion => "CONDICION",
                        _                          => throw new NotSupportedException()
                    };
                    p_escritor.WriteStringValue(coincidencia);
                    p_escritor.WritePropertyName("SEN_MAYUS");
                    p_escritor.WriteBooleanValue(criterio.SensibleMayusculas);
                    p_escritor.WriteEndObject();
                }

                p_escritor.WriteEndObject();
            }

            p_escritor.WriteEndArray();
        }

        public static readonly ConversorDeCondicion Predeterminado = new();
    }
}
