#region Controles y declaraciones

#region IAppServerService
namespace KNmRrcesBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmRrcesWCF", SessionMode = System.ServiceModel.SessionMode.Required)]
    public interface IAppServerService
    {
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmRrcesWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmRrcesWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmRrcesWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmRrcesWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmRrcesWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmRrcesWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmRrcesWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmRrcesWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmRrcesWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmRrcesWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmRrcesWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmRrcesWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmRrcesWCF/AS_Execute", ReplyAction = "http://kactus/IKNmRrcesWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]    
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);      
    
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRrcesWCF/ProgramLogin", ReplyAction="http://kactus/IKNmRrcesWCF/ProgramLoginResponse")]
[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmRrcesWCF/Generic", ReplyAction = "http://kactus/IKNmRrcesWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
int Generic(object[] pDataIN, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmRrcesWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmRrcesWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();


        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmRrcesWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmRrcesWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);


        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmRrcesWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmRrcesWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmRrcesWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmRrcesWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmRrcesWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmRrcesWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRrcesWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmRrcesWCF/EjecutarSQLResponse")]
[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
#endregion



#endregion
