using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>Entrega al DataContractSerializer de cada operación sus tipos conocidos ([ServiceKnownType]),
    /// que Mono no pasa en las operaciones síncronas. Se aplica al endpoint del cliente y al del servidor.</summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operacion;

        public KnownTypesBehavior(OperationDescription operacion) : base(operacion)
        {
            this.operacion = operacion;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            // Union adds the operation's known types to the ones passed in and drops duplicates.
            return new DataContractSerializer(type, name, ns, knownTypes.Union(operacion.KnownTypes));
        }

        /// <summary>
        /// Must run before CreateChannel or host.Open, as both callers do.
        /// </summary>
        public static void Aplicar(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                // The default behavior is removed first, so each operation keeps only this
                // serializer behavior.
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new KnownTypesBehavior(operacion));
            }
        }
    }
}
