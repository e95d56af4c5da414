// Stand-in for the Kactus application server: the service of one session, which computes each answer from the call's
// input and the session; the providers' records and params are the server's, shared by all its sessions.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using KNmPrcrdBD.ServiceReference;

namespace KNmPrcrdWCF
{
    class Proveedor
    {
        public List<Object> Registros = new List<Object>();
        public Object Params;
    }

    class Servicio : IKNmPrcrdWCF
    {
        readonly ConcurrentDictionary<String, Proveedor> proveedores;
        Object empresa;

        public String Usuario { get; private set; }

        public Servicio(ConcurrentDictionary<String, Proveedor> proveedores)
        {
            this.proveedores = proveedores;
        }

        Proveedor Proveedor(String nombre)
        {
            return proveedores.GetOrAdd(nombre, _ => new Proveedor());
        }

        int Eco(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new Object[] { Usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            String usuario = Convert.ToString(pDataIN?.FirstOrDefault());
            pDataOUT = null;
            pStError = "";
            if (usuario == "")
            {
                pStError = "Usuario no válido: el usuario está vacío";
                return 1;
            }
            Usuario = usuario;
            pDataOUT = new Object[] { usuario };
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            return Eco(pDataIN, out pDataOUT);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            return Eco(pDataIN, out pDataOUT);
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pStError = "";
            return Eco(pDataIn, out pDataOut);
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pStError = "";
            return Eco(pDataIn, out pDataOut);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine("ActualizarSalidas " + pStCodProg);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(programa => (Object)(programa + ".exe")).ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Proveedor(ProviderName).Registros.Add(Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Proveedor proveedor = Proveedor(ProviderName);
            proveedor.Params = Params;
            Object[] registros = proveedor.Registros.Take(Count == -1 ? int.MaxValue : Count).ToArray();
            RecsOut = registros.Length;
            return registros;
        }

        // The contract knows no array type for this result: the names go comma-separated.
        public object AS_GetProviderNames()
        {
            return String.Join(",", proveedores.Where(proveedor => proveedor.Value.Registros.Count > 0).Select(proveedor => proveedor.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Proveedor(ProviderName).Params;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Proveedor(ProviderName).Params = Params;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }
    }
}
