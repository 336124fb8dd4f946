/*
 * Serialises an Ordenacion to JSON but cannot read one back. Each sort pair becomes an object, so
 * ("Edad", true) is written as {"CAMPO":"Edad","DESCENDENTE":true} inside an array.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalrazo.Filtros
{
    public class ConversorDeOrdenacion : JsonConverter<Ordenacion>
    {
        public override Ordenacion Read(ref Utf8JsonReader p_lector, Type p_tipoOrigen, JsonSerializerOptions p_opciones)
        {
            // Deserialising an Ordenacion with this converter always throws.
            throw new NotSupportedException();
        }

        public override void Write(Utf8JsonWriter p_escritor, Ordenacion p_orden, JsonSerializerOptions p_opciones)
        {
            // An empty Campos array is written as [].
            p_escritor.WriteStartArray();

            foreach ((String campo, Boolean descendente) in p_orden.Campos)
            {
                p_escritor.WriteStartObject();
                p_escritor.WriteString("CAMPO", campo);
                p_escritor.WriteBoolean("DESCENDENTE", descendente);
                p_escritor.WriteEndObject();
            }

            p_escritor.WriteEndArray();
        }

        /// <summary>
        /// The converter keeps no fields, so this one instance can be shared.
        /// </summary>
        public static readonly ConversorDeOrdenacion Predeterminado = new();
    }
}
