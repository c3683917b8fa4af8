/*
 * Describes one stored file for data-contract serialization, where only [DataMember] properties
 * are written. The constructor sets every member except transactionId, which stays null until
 * assigned, and stores isPublic as publicFile.
 */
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

        /// <summary>
        /// DataContractSerializer skips this constructor when deserializing and fills members
        /// straight from the payload.
        /// </summary>
        public FileDesc(string name, string path, long size, string fileExtension, bool isPublic, string description)
        {
            this.name = name;
            this.path = path;
            this.size = size;
            this.fileExtension = fileExtension;
            this.publicFile = isPublic;
            this.description = description;
        }
    }
}
