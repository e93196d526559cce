// Ejemplo: hace la parte del programa Delphi que carga KNmRrces por COM.
// Uso: mono Cliente.exe <servidor> <servicio> <usuario> <clave>; luego una llamada por línea en la entrada estándar.
using System;
using System.Linq;
using System.Reflection;
using KNmRrcesBD;

namespace Cliente
{
    /// <summary>
    /// Turns each line of text into one call on a single KNmRrces object, resolving the method and
    /// its arguments by reflection and printing the result and every by-ref value.
    /// </summary>
    class Cliente
    {
        static void Main(string[] args)
        {
            KNmRrces server = new KNmRrces();
            // args[0] and args[1] go to Set_Appserver and args[2] and args[3] to ProgramLogin, so
            // the program needs four arguments; with fewer, indexing args throws before any call
            // is made.
            Llamar(server, "Set_Appserver " + args[0] + " " + args[1]);
            Llamar(server, "ProgramLogin " + args[2] + " " + args[3]);
            string linea;
            // The loop ends when standard input closes and ReadLine returns null; Llamar prints
            // any error itself, so one failing line does not stop the loop.
            while ((linea = Console.ReadLine()) != null)
            {
                Llamar(server, linea);
            }
            server.Dispose();
        }

        // Línea: el método y sus argumentos en orden (OwnerData no se escribe); las palabras que sobran
        // son los elementos del argumento arreglo (pDataIN, Delta, Data, Params...).
        static void Llamar(KNmRrces server, string linea)
        {
            // RemoveEmptyEntries treats runs of spaces as one separator and turns a blank line
            // into zero words, so no single word can contain a space.
            string[] palabras = linea.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (palabras.Length == 0)
            {
                return;
            }
            // Names starting with AS_ are looked up on Midas.IAppServer and all others on
            // IKNmRrces; GetMethod matches case-sensitively and gives null for an unknown name.
            MethodInfo metodo = (palabras[0].StartsWith("AS_") ? typeof(Midas.IAppServer) : typeof(IKNmRrces)).GetMethod(palabras[0]);
            if (metodo == null)
            {
                Console.WriteLine("Error: método desconocido " + palabras[0]);
                return;
            }
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] valores = new object[parametros.Length];
            // Word 0 is the method name, so reading starts at 1; arreglo stays -1 when no
            // parameter takes the leftover words.
            int siguiente = 1;
            int arreglo = -1;
            try
            {
                for (int i = 0; i < parametros.Length; i++)
                {
                    ParameterInfo p = parametros[i];
                    // A ref or out parameter reports a type such as Object&, so its element type
                    // decides how the word is converted.
                    Type tipo = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
                    // Skipped slots stay null, and Invoke writes the out and ref results back into
                    // them.
                    if (p.IsOut || p.Name == "OwnerData")
                    {
                        continue;
                    }
                    // Row is left out so that AS_RowRequest reads it as one word, passed as a
                    // string; if several parameters match, only the last one gets the leftover
                    // words and the others stay null.
                    if (tipo == typeof(object) && p.Name != "Row")
                    {
                        arreglo = i;
                        continue;
                    }
                    // When words run out the value is an empty string, which int.Parse rejects
                    // with a FormatException that the catch prints.
                    string palabra = siguiente < palabras.Length ? palabras[siguiente++] : "";
                    // Only int is converted, and every other type receives the raw string.
                    valores[i] = tipo == typeof(int) ? (object)int.Parse(palabra) : palabra;
                }
                if (arreglo >= 0)
                {
                    // "AS_ApplyUpdates clientes 0 Ana 25" gives ProviderName "clientes", MaxErrors
                    // 0 and Delta {"Ana", "25"}, so the array elements are strings, not numbers.
                    valores[arreglo] = palabras.Skip(siguiente).ToArray<object>();
                }
                object resultado = metodo.Invoke(server, valores);
                if (metodo.ReturnType != typeof(void))
                {
                    Console.WriteLine("Resultado: " + Texto(resultado));
                }
                // After Invoke the by-ref slots of valores hold what the method wrote, so
                // OwnerData is printed too.
                for (int i = 0; i < parametros.Length; i++)
                {
                    if (parametros[i].ParameterType.IsByRef)
                    {
                        Console.WriteLine(parametros[i].Name + ": " + Texto(valores[i]));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the invoked method arrive wrapped in a
                // TargetInvocationException, so the inner message is shown; parse errors have no
                // inner exception and show their own message.
                Console.WriteLine("Error: " + (ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Prints nested arrays in brackets, so {"a", {1, 2}} becomes "[a, [1, 2]]".
        /// </summary>
        static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
        }
    }
}
