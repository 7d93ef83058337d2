// Stand-in for the Kactus application server, which can't be had here: hosts IKSoTrapeWCF at
// net.tcp://localhost:<port>/IKSoTrapeWCF, one instance per session, and answers each call from
// its input and the session's state, with no database. Stops on Enter or at the end of its input.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using KSoTrapeBD.ServiceReference;

namespace KactusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServidorKactus : IKSoTrapeWCF
    {
        // Paquetes de datos por proveedor, comunes a todas las sesiones
        private static readonly Dictionary<string, object> g_proveedores = new Dictionary<string, object>();
        private string g_usuario;
        private object g_empresa;

        private void VerificaSesion()
        {
            if (g_usuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";

            string lStUsuario = pDataIN[0] as string;
            if (string.IsNullOrEmpty(lStUsuario))
            {
                pStError = "Usuario o clave vacíos";
                return 1;
            }

            g_usuario = lStUsuario;
            pDataOUT = new object[] { lStUsuario, OperationContext.Current.SessionId };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            VerificaSesion();
            g_empresa = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            VerificaSesion();
            pDataOUT = new object[] { g_empresa, pDataIN };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            VerificaSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            VerificaSesion();
            Console.WriteLine("salida " + pStCodProg + " " + g_usuario);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            VerificaSesion();
            pDataOUT = pArrPrograma.Select(loPrograma => (object)(loPrograma + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            VerificaSesion();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            VerificaSesion();
            pDataOUT = null;
            pStError = "";

            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Sentencia vacía";
                return 1;
            }

            pDataOUT = pDataIN;
            return 0;
        }

        /// <summary>
        /// The delta simply replaces the packet kept under that provider name, which all sessions
        /// share. ErrorCount is always 0 and the result null, whereas a DataSnap provider applies
        /// the delta's changes to its dataset and reports the records that failed.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            VerificaSesion();
            lock (g_proveedores)
                g_proveedores[ProviderName] = Delta;

            ErrorCount = 0;
            return null;
        }

        /// <summary>
        /// The stored packet comes back unchanged with RecsOut 1, or null and 0 when none was
        /// stored. Count, Options, CommandText and Params are ignored, whereas a DataSnap provider
        /// fetches up to Count records from its dataset.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            VerificaSesion();
            object loPaquete;
            lock (g_proveedores)
                g_proveedores.TryGetValue(ProviderName, out loPaquete);

            RecsOut = loPaquete == null ? 0 : 1;
            return loPaquete;
        }

        public object AS_GetProviderNames()
        {
            VerificaSesion();
            lock (g_proveedores)
                return string.Join(";", g_proveedores.Keys);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            VerificaSesion();
            return Data;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            VerificaSesion();
            return Row;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            VerificaSesion();
            return OwnerData;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            VerificaSesion();
            Params = new object[] { CommandText, Params };
        }
    }

    // Mono omite ServiceKnownType(typeof(object[])) en las operaciones sincrónicas: se agrega aquí
    class SerializadorObjetos : DataContractSerializerOperationBehavior
    {
        public SerializadorObjetos(OperationDescription pOperacion) : base(pOperacion)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    // La falla propia de Mono no tiene código ni RelatesTo y el cliente .NET espera hasta su time-out
    class ManejadorFallas : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            MessageFault loFalla = MessageFault.CreateFault(new FaultCode("Sender"), error.Message);
            fault = Message.CreateMessage(version, loFalla, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher loDespachador in serviceHostBase.ChannelDispatchers)
                loDespachador.ErrorHandlers.Add(this);
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            ServiceHost loHost = new ServiceHost(typeof(ServidorKactus));
            ServiceEndpoint loPunto = loHost.AddServiceEndpoint(typeof(IKSoTrapeWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + args[0] + "/IKSoTrapeWCF");

            foreach (OperationDescription loOperacion in loPunto.Contract.Operations)
            {
                loOperacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                loOperacion.Behaviors.Add(new SerializadorObjetos(loOperacion));
            }
            loHost.Description.Behaviors.Add(new ManejadorFallas());

            loHost.Open();
            Console.WriteLine("KactusServer escuchando en " + loPunto.Address);

            Console.ReadLine();
            loHost.Close();
        }
    }
}
