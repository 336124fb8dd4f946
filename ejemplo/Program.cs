/*
 * Filters three sample people with a condition built from the first command-line argument, prints
 * the name, age and city of each match, and then prints the result of
 * LlamadasDalrazo.OpcionesListado for that condition with a two-field sort. The three sample types
 * only hold data, and the filter reaches them through Where.
 */
using System;
using System.Linq;
using Dalrazo.Filtros;

// Ejemplo: filtra unas personas con la condición del primer argumento y escribe las opciones de listado.
var v_personas = new[]
{
    new Persona { Nombre = "Ana",   Edad = 31, Dir = new Direccion { Ciudad = "Madrid" },  Tels = new[] { new Telefono { Tipo = "fijo", Numero = "910000001" } } },
    new Persona { Nombre = "Luis",  Edad = 22, Dir = new Direccion { Ciudad = "Sevilla" }, Tels = new[] { new Telefono { Tipo = "movil", Numero = "600000002" } } },
    new Persona { Nombre = "Marta", Edad = 45, Dir = new Direccion { Ciudad = "Bilbao" },  Tels = new[] { new Telefono { Tipo = "fijo", Numero = "944000003" } } },
};

// With no argument, the filter text defaults to (Edad:'>25').
String v_texto = args.Length > 0 ? args[0] : "(Edad:'>25')";

try
{
    Condicion v_condicion = Condicion.Crea(v_texto);

    // The predicate is created once for Persona and is then applied to each person in array order.
    foreach (Persona v_persona in v_personas.Where(v_condicion.DamePredicado<Persona>()))
    {
        Console.WriteLine($"{v_persona.Nombre}, {v_persona.Edad}, {v_persona.Dir.Ciudad}");
    }

    // The sort pairs are passed in this order: Edad with true, then Nombre with false.
    Console.WriteLine(LlamadasDalrazo.OpcionesListado(v_condicion, new Ordenacion(("Edad", true), ("Nombre", false)), 1, 20));
}
catch (CondicionException v_error)
{
    // Only CondicionException is caught here, so any other exception stops the program.
    Console.WriteLine(v_error.Message);
}

public class Persona
{
    public String Nombre { get; set; }
    public Int32 Edad { get; set; }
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
