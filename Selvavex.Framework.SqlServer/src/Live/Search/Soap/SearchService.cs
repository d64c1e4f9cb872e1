namespace Selvavex.Framework.SqlServer.Live.Search.Soap
{

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://schemas.microsoft.com/MSNSearch/2005/09/fex", ConfigurationName="Live.Search.Soap.MSNSearchPortType")]
    internal interface MSNSearchPortType
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/MSNSearch/2005/09/fex/Search", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Response")]
        Selvavex.Framework.SqlServer.Live.Search.SearchResponse Search(Selvavex.Framework.SqlServer.Live.Search.SearchRequest Request);
    }

    #region 类型

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.20506.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/MSNSearch/2005/09/fex")]
    public enum SourceType {
        
        Web,
        
        News,
        
        Ads,
        
        InlineAnswers,
        
        PhoneBook,
        
        WordBreaker,
        
        Spelling,
        
        QueryLocation,
        
        Image,
        
        Video,
    }
    #endregion
}
