using System.Runtime.Serialization;

namespace PABHtml.Models
{
    [DataContract]
    public class FileDesc
    {
        [DataMember]
        public string transactionId {get; set;}
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string path { get; set; }
        [DataMember]
        public string fileExtension { get; set; }
        [DataMember]
        public long size { get; set; }
        [DataMember]
        public bool publicFile { get; set; }
        [DataMember]
        public string description { get; set; }

        public FileDesc(string n, string p, long s, string fe, bool isPublic, string descript)
        {
            this.name = n;
            this.path = p;
            this.size = s;
            this.fileExtension = fe;
            this.publicFile = isPublic;
            this.description = descript;
        }
    }
}
