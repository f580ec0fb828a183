namespace VideoOS.PelnoNix {
    using System.Xml.Serialization;

    /// <summary>
    /// Result document of a gateway database query; Item holds the part that was asked for.
    /// </summary>
    [XmlRoot("VI_DBAction_Result")]
    public class VI_DBAction_Result
    {
        [XmlElement("VI_Agent_Configuration", typeof(VI_DBAction_ResultVI_Agent_Configuration))]
        public object Item;
    }

    public class VI_DBAction_ResultVI_Agent_Configuration
    {
    }
}
