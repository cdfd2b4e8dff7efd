/*
 * Plain holder for the four values kept in the licence XML file.
 */
namespace DaldaVio
{
    public class LicenceXmlDocumnet
    {
        public string Registered { get; set; }
        public string RegisteredDate { get; set; }
        public string key { get; set; }
        public int Validity { get; set; }
    }
}
