// Does the Delphi client's part: creates KNmPrcrd as the client does and calls each of its methods once.
// dotnet run --project example -- localhost:8733 KNmPrcrdWCF USER COMPANY
using System;
using System.Runtime.InteropServices;
using KNmPrcrdBD;

// Object arrays render recursively in braces, and anything else goes through Convert.ToString,
// which turns null into an empty string: an array of "ana", null and an array holding 1 prints as
// { ana, , { 1 } }.
String Texto(Object valor)
{
    return valor is Object[] arreglo ? "{ " + String.Join(", ", Array.ConvertAll(arreglo, Texto)) + " }" : Convert.ToString(valor);
}

KNmPrcrd kactus = new KNmPrcrd();
try
{
    kactus.Set_Appserver(args[0], args[1]);
    int resultado = kactus.ProgramLogin(new Object[] { args[2] }, out Object salida, out String error);
    Console.WriteLine("ProgramLogin: " + resultado + " " + Texto(salida) + " " + error);
    if (resultado != 0)
    {
        return 1;
    }
    Console.WriteLine("BuscarFechaServidor: " + kactus.BuscarFechaServidor());
    kactus.AsignaEmpresa(new Object[] { args[3] });
    Console.WriteLine("AsignaEmpresa: " + args[3]);
    Console.WriteLine("Generic: " + kactus.Generic(new Object[] { "consulta" }, out salida) + " " + Texto(salida));
    Console.WriteLine("EjecutarSQL: " + kactus.EjecutarSQL(new Object[] { "SELECT * FROM empleados" }, out salida, out error) + " " + Texto(salida) + " " + error);
    Console.WriteLine("Procesar: " + kactus.Procesar(new Object[] { "NOMINA", 2026 }, out salida, out error) + " " + Texto(salida) + " " + error);
    Console.WriteLine("Progreso: " + kactus.Progreso(new Object[] { "NOMINA" }, out salida, out error) + " " + Texto(salida) + " " + error);
    kactus.ActualizarSalidas("NMPRCRD");
    Console.WriteLine("ActualizarSalidas: NMPRCRD");
    kactus.BuscarPathProgramaArreglo(new Object[] { "NMPRCRD", "NMLIQUID" }, "", "U", args[2], out salida);
    Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(salida));
    Console.WriteLine("GenerarRMT: " + kactus.GenerarRMT(new Object[] { "RMT", 1 }));

    Object owner = null;
    // Typed Object because AS_GetRecords and AS_Execute take the params as ref object.
    Object parametros = new Object[] { "codigo", 1 };
    Console.WriteLine("AS_ApplyUpdates: " + Texto(kactus.AS_ApplyUpdates("empleados", new Object[] { 1, "Ana" }, 0, out int errores, ref owner)) + " errores " + errores);
    // Count -1 asks for all of the provider's records.
    Console.WriteLine("AS_GetRecords: " + Texto(kactus.AS_GetRecords("empleados", -1, out int registros, 0, "SELECT * FROM empleados", ref parametros, ref owner)) + " registros " + registros);
    Console.WriteLine("AS_GetProviderNames: " + Texto(kactus.AS_GetProviderNames()));
    Console.WriteLine("AS_GetParams: " + Texto(kactus.AS_GetParams("empleados", ref owner)));
    Console.WriteLine("AS_DataRequest: " + Texto(kactus.AS_DataRequest("empleados", new Object[] { "dato" })));
    Console.WriteLine("AS_RowRequest: " + Texto(kactus.AS_RowRequest("empleados", new Object[] { 1 }, 0, ref owner)));
    // AS_Execute may hand back other params by ref, and those are what is printed below.
    parametros = new Object[] { "codigo", 2 };
    kactus.AS_Execute("empleados", "DELETE FROM empleados", ref parametros, ref owner);
    Console.WriteLine("AS_Execute: " + Texto(parametros));
    return 0;
}
catch (COMException exc)
{
    // Server faults arrive as COMException; the run prints the message and exits with 1.
    Console.WriteLine(exc.Message);
    return 1;
}
finally
{
    // Also runs after the early return on a failed login.
    kactus.Dispose();
}
