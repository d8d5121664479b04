using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// View model for API requests
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class BaseRequestViewModel : IRequestViewModel
    {
        /// <summary>
        /// Manufacturer information for the ERP system instancing the request
        /// </summary>
        public ErpMetaData ErpMetaData { get; set; }
        /// <summary>
        /// ZALDETIA API Key - for API access identification
        /// </summary>
        public string ApiKey { get; set; }
    }

    /// <summary>
    /// Groups the name, version and modules of the ERP system sending the request. Every request
    /// carries it through BaseRequestViewModel.ErpMetaData.
    /// </summary>
    public class ErpMetaData
    {
        /// <summary>
        /// Name of the ERP system instancing this request
        /// </summary>
        public string ErpName { get; set; }

        /// <summary>
        /// Version of the ERP system instancing this request
        /// </summary>
        public string ErpVersion { get; set; }

        /// <summary>
        /// Collection of ERP Modules

        /// </summary>
        public List<ErpModule> ErpModules { get; set; }

        /// <summary>
        /// Nested in ErpMetaData, so code elsewhere refers to it as ErpMetaData.ErpModule. There is
        /// one entry per module listed in ErpModules.
        /// </summary>
        public class ErpModule
        {
            /// <summary>
            /// Name of ERP Module sourcing the request
            /// </summary>
            public string ModuleName { get; set; }

            /// <summary>
            /// Version of the ERP Module instancing this request
            /// </summary>  
            public string ModuleVersion { get; set; }
        }
    }
}
