/*
 * A message attachment, described by id, file name and content type and serialized as public-field
 * elements.
 */
using System;
using System.Xml.Serialization;

namespace CyleRex
{
    [XmlTypeAttribute(TypeName = "MessageAttachment")]
    [Serializable()]
    [XmlRootAttribute("MessageAttachment", Namespace = "", IsNullable = true)]
    public class NetMessageAttachment
    {
        public string MessageAttachmentId;
        public string FileName;
        public string ContentType;
    }
}
