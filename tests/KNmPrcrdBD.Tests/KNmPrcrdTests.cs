using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using KNmPrcrdWCF;
using Xunit;

namespace KNmPrcrdBD.Tests
{
    // Each test goes through KNmPrcrd as the Delphi client does, against the stand-in server on a free loopback port.
    public class KNmPrcrdTests : IDisposable
    {
        readonly Servidor servidor = Servidor.Iniciar(0, 600);

        // The WCF client waits on thread-pool work in its synchronous calls: with few threads the pool's slow growth
        // delays a call by a second, past the one-second idle time of the lost-session test.
        static KNmPrcrdTests()
        {
            ThreadPool.SetMinThreads(16, 16);
        }

        public void Dispose()
        {
            servidor.Dispose();
        }

        static KNmPrcrd Conectar(Servidor servidor, String servicio = "KNmPrcrdWCF")
        {
            KNmPrcrd kactus = new KNmPrcrd();
            kactus.Set_Appserver("localhost:" + servidor.Puerto, servicio);
            return kactus;
        }

        static KNmPrcrd Ingresar(Servidor servidor, String usuario = "ana")
        {
            KNmPrcrd kactus = Conectar(servidor);
            Assert.Equal(0, kactus.ProgramLogin(new object[] { usuario }, out object salida, out string error));
            return kactus;
        }

        [Fact]
        public void ConectaEIngresa()
        {
            KNmPrcrd kactus = Conectar(servidor);
            // The server takes only the first item as the user and ignores the rest, so salida
            // comes back as { "ana" }.
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out object salida, out string error));
            Assert.Contains("ana", (object[])salida);
            kactus.Dispose();
        }

        [Fact]
        public void BuscaLaFechaDelServidor()
        {
            // Arguments are evaluated left to right, so the server's time is taken before the
            // upper bound is; the minute of slack covers the lower side.
            Assert.InRange(Ingresar(servidor).BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void GenericDevuelveElUsuarioYLaEntrada()
        {
            Assert.Equal(2, Ingresar(servidor).Generic(new object[] { "a", 1 }, out object salida));
            // Eco returns the input's length, 2, and puts user and company first; no company was
            // assigned, so the second item is null.
            Assert.Equal(new object[] { "ana", null, "a", 1 }, salida);
        }

        [Fact]
        public void ActualizaSalidasEnElServidor()
        {
            StringWriter consola = new StringWriter();
            // The server runs in this process, so the Console.WriteLine that ActualizarSalidas
            // makes lands in this writer.
            Console.SetOut(consola);
            Ingresar(servidor).ActualizarSalidas("NMPRCRD");
            Assert.Contains("ActualizarSalidas NMPRCRD", consola.ToString());
        }

        [Fact]
        public void BuscaLosPathsDeLosProgramas()
        {
            Ingresar(servidor).BuscarPathProgramaArreglo(new object[] { "NMPRCRD", "NMLIQUID" }, "", "U", "ana", out object salida);
            Assert.Equal(new object[] { "NMPRCRD.exe", "NMLIQUID.exe" }, salida);
        }

        [Fact]
        public void GeneraRMT()
        {
            Assert.Equal(3, Ingresar(servidor).GenerarRMT(new object[] { "RMT", 1, 2 }));
        }

        [Fact]
        public void AsignaLaEmpresaDeLaSesion()
        {
            KNmPrcrd kactus = Ingresar(servidor);
            kactus.AsignaEmpresa(new object[] { "EMP01" });
            kactus.Generic(new object[] { "a" }, out object salida);
            Assert.Equal("EMP01", ((object[])salida)[1]);
        }

        [Fact]
        public void EjecutaSQL()
        {
            Assert.Equal(1, Ingresar(servidor).EjecutarSQL(new object[] { "SELECT 1" }, out object salida, out string error));
            Assert.Equal(new object[] { "ana", null, "SELECT 1" }, salida);
        }

        [Fact]
        public void ProcesaUnProceso()
        {
            Assert.Equal(1, Ingresar(servidor).Procesar(new object[] { "NOMINA" }, out object salida, out string error));
            Assert.Equal(new object[] { "ana", null, "NOMINA" }, salida);
        }

        [Fact]
        public void ConsultaElProgreso()
        {
            Assert.Equal(1, Ingresar(servidor).Progreso(new object[] { "NOMINA" }, out object salida, out string error));
            Assert.Equal(new object[] { "ana", null, "NOMINA" }, salida);
        }

        [Fact]
        public void ProveeDatosComoMidas()
        {
            KNmPrcrd kactus = Ingresar(servidor);
            object owner = null;
            object parametros = new object[] { "codigo", 1 };
            // Servicio returns null here, which reaches the caller as DBNull.Value.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("empleados", new object[] { 1, "Ana" }, 0, out int errores, ref owner));
            // Count -1 takes every record; the one delta just applied is the only one.
            Assert.Equal(new object[] { new object[] { 1, "Ana" } }, kactus.AS_GetRecords("empleados", -1, out int registros, 0, "SELECT", ref parametros, ref owner));
            Assert.Equal(1, registros);
            // Lists names of providers holding records, joined with commas; this test's server has
            // only one.
            Assert.Equal("empleados", kactus.AS_GetProviderNames());
            Assert.Equal(new object[] { "codigo", 1 }, kactus.AS_GetParams("empleados", ref owner));
            Assert.Equal(new object[] { "dato" }, kactus.AS_DataRequest("empleados", new object[] { "dato" }));
            Assert.Equal("fila", kactus.AS_RowRequest("empleados", "fila", 0, ref owner));
            parametros = new object[] { "codigo", 2 };
            // AS_Execute overwrites the provider's params, so the next read sees code 2.
            kactus.AS_Execute("empleados", "DELETE", ref parametros, ref owner);
            Assert.Equal(new object[] { "codigo", 2 }, kactus.AS_GetParams("empleados", ref owner));
        }

        [Fact]
        public void RechazaUnUsuarioVacio()
        {
            // Conectar, not Ingresar: the empty user is refused with result 1 and an error that
            // contains vacío.
            Assert.Equal(1, Conectar(servidor).ProgramLogin(new object[] { "" }, out object salida, out string error));
            Assert.Contains("vacío", error);
        }

        [Fact]
        public void UnServidorInalcanzableDevuelveElError()
        {
            // The service name Otro does not match /KNmPrcrdWCF, so the server answers the
            // preamble with an EndpointNotFound fault and closes. Calls with an error
            // out-parameter report the failure there and still return 0. Generic, which has no
            // error parameter, throws a COMException that mentions inactividad.
            KNmPrcrd kactus = Conectar(servidor, "Otro");
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana" }, out object salida, out string error));
            Assert.Contains("Otro", error);
            Assert.Equal(0, kactus.Procesar(new object[] { "NOMINA" }, out salida, out error));
            Assert.NotEmpty(error);
            Assert.Contains("inactividad", Assert.Throws<COMException>(() => kactus.Generic(new object[] { "a" }, out salida)).Message);
        }

        [Fact]
        public void UnaFallaDelServidorLlegaComoCOMException()
        {
            // The fault's reason text reaches the caller unchanged as the COMException message.
            COMException exc = Assert.Throws<COMException>(() => Conectar(servidor).Generic(new object[] { "a" }, out object salida));
            Assert.Equal("La sesión no ha ingresado: llame primero a ProgramLogin", exc.Message);
        }

        [Fact]
        public void DBNullSeEnviaComoCadenaVacia()
        {
            KNmPrcrd kactus = Ingresar(servidor);
            object owner = null;
            object parametros = DBNull.Value;
            // DBNull.Value is sent as a one-item array holding an empty string, so Eco counts 1
            // and echoes "".
            Assert.Equal(1, kactus.Generic(DBNull.Value, out object salida));
            Assert.Equal(new object[] { "ana", null, "" }, salida);
            Assert.Equal(new object[] { "" }, kactus.AS_DataRequest("vacio", DBNull.Value));
            // Provider vacio has no records, so the result is empty, while its params are stored
            // as { "" }, as the next line reads back.
            Assert.Empty((object[])kactus.AS_GetRecords("vacio", -1, out int registros, 0, null, ref parametros, ref owner));
            Assert.Equal(new object[] { "" }, kactus.AS_GetParams("vacio", ref owner));
        }

        [Fact]
        public void LosParamsConArreglosLleganEnteros()
        {
            KNmPrcrd kactus = Ingresar(servidor);
            object owner = null;
            // These params nest arrays inside an array; the serializer knows Object[], so the
            // inner pairs survive the round trip.
            object parametros = new object[] { new object[] { "codigo", 1 }, new object[] { "nombre", "Ana" } };
            kactus.AS_GetRecords("paquete", 5, out int registros, 0, "SELECT", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { "codigo", 1 }, new object[] { "nombre", "Ana" } }, kactus.AS_GetParams("paquete", ref owner));
        }

        [Fact]
        public void RecuperaLaSesionPerdida()
        {
            using Servidor inactivo = Servidor.Iniciar(0, 1);
            // One-second idle limit: the server aborts a session after a second without a message.
            KNmPrcrd kactus = Ingresar(inactivo);
            KNmPrcrd otra = Ingresar(inactivo, "luis");
            object owner = null;
            object parametros = DBNull.Value;
            // This sleep is longer than the limit, so the server aborts both sessions.
            Thread.Sleep(1500);
            kactus.EjecutarSQL(new object[] { "SELECT 1" }, out object salida, out string error);
            // A new session starts with no user, so "ana" here shows the client logged in again on
            // its own.
            Assert.Equal("ana", ((object[])salida)[0]);
            // The other client's call on its aborted session throws instead, with a message that
            // mentions inactividad.
            Assert.Contains("inactividad", Assert.Throws<COMException>(() => otra.BuscarFechaServidor()).Message);
            otra.Dispose(); // the faulted channel is aborted, not closed
            Thread.Sleep(1500);
            kactus.Progreso(new object[] { "NOMINA" }, out salida, out error);
            Assert.Equal("ana", ((object[])salida)[0]);
            Thread.Sleep(1500);
            // After a third idle period an AS_ call works too; provider nuevo has no records, so
            // the result is empty.
            Assert.Empty((object[])kactus.AS_GetRecords("nuevo", -1, out int registros, 0, "SELECT", ref parametros, ref owner));
        }

        [Fact]
        public void DespuesDeDisposeNoHayCanal()
        {
            KNmPrcrd kactus = Ingresar(servidor);
            kactus.Dispose();
            // Calls after Dispose throw COMException.
            Assert.Throws<COMException>(() => kactus.Generic(new object[] { "a" }, out object salida));
        }
    }
}
