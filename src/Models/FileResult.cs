/*
 * Reply shape for file operations, splitting entries into public and private lists with a total
 * size, message text and optional raw bytes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PABHtml.Models
{
    [DataContract]
    public class FileResult
    {
        /// <summary>
        /// Starts both lists empty and the size at 0; DataContractSerializer does not run this, so
        /// lists missing from a payload deserialize as null.
        /// </summary>
        public FileResult() 
        {
            publicFiles = new List<FileDesc>();
            privateFiles = new List<FileDesc>();
            filesSize = 0;
        }

        [DataMember]
        public List<FileDesc> publicFiles { get; set; }
        [DataMember]
        public List<FileDesc> privateFiles { get; set; }
        [DataMember]
        public long filesSize { get; set; }
        [DataMember]
        public string message { get; set; }
        [DataMember]
        public string errorMessage { get; set; }

        [DataMember]
        public byte[] fileData { get; set; }
    }
}
