using System;

namespace _valrevel.ModelsDirectory.Api.Client.Models {

    /// <summary>
    /// ManufacturerId is the only non-string field. The string fields stay null when not supplied.
    /// </summary>
    public class OidModel
    {
        /// <summary>
        /// Id producenta - są statyczny id, określone raz zapisane na stałe w bazie.
        /// </summary>
        public int ManufacturerId { get; set; }
        /// <summary>
        /// Źródło pochodzenia danego urzadzenia. Nazwa systemu nadrzędnego wykrywającego to urządzenie.
        /// Pochodzi z CfgItemNetwork o kluczu Customer.
        /// </summary>
        public string FullModelKey { get; set; }
        /// <summary>
        /// Raczej nazwa modelu/typu np.: valrevel_IntraGrate_LS (enterprise LS) -> analogicznie do SysObjectId; 
        /// Pochodzi z CfgItemNetwork o kluczu IrcKod.
        /// </summary>
        public string ModelName { get; set; }
        /// <summary>
        /// Unikalny Id urządzenia nadany prze jego producenta w postaci np. 1.3.6.1.4.1.311.1.1.3.1.2   
        /// Więcej na: http://www.oid-info.com/get/1.3.6.1.4.1.311.1.1.3.1.2 .
        /// Pochodzi z CfgItemNetwork o kluczu SystemOID.
        /// </summary>
        public string SysObjectId { get; set; }
        /// <summary>
        /// Dokładny opis urządzenia np. Hardware: x86 Family 6 Model 23 Stepping 6 AT/AT COMPATIBLE - Software: Windows 2000 Version 5.0 (Build 2195 Uniprocessor Free)
        /// Pochodzi z CfgItemNetwork o kluczu SystemDesc.
        /// </summary>
        public string SysDescription { get; set; }
        /// <summary>
        /// Operatorzy sieci lub inne niezarezerwowane wartości.
        /// Pochodzi z CfgItemNetwork o kluczu HrDeviceID.
        /// </summary>
        public string HrDeviceId { get; set; }
        /// <summary>
        /// Opis urządzenia z pola &lt;Description&gt; klas wyliczających.
        /// Pochodzi z CfgItemNetwork o kluczu HrDeviceDesc.
        /// </summary>
        public string HrDeviceDescription { get; set; }
    }

    /// <summary>
    /// Carries the same string fields as OidModel but has no ManufacturerId.
    /// </summary>
    public class OidModelSaveRequest
    {
        public string ModelName { get; set; }
        public string FullModelKey { get; set; }
        public string SysObjectId { get; set; }
        public string SysDescription { get; set; }
        public string HrDeviceId { get; set; }
        public string HrDeviceDescription { get; set; }
    }
}
