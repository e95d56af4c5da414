using System;
using KNmPrcrdWCF;
using Xunit;

namespace KNmPrcrdBD.Tests
{
    public class KNmPrcrdTests
    {
        [Fact]
        public void ConectaEIngresa()
        {
            using Servidor servidor = Servidor.Iniciar(0, 600);
            KNmPrcrd kactus = new KNmPrcrd();
            kactus.Set_Appserver("localhost:" + servidor.Puerto, "KNmPrcrdWCF");
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out object salida, out string error));
            Assert.Contains("ana", (object[])salida);
            kactus.Dispose();
        }
    }
}
