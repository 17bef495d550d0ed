/*
 * Lets an IPEndPoint pass through XML serialization by exposing it as a text property in the form
 * address;port, while the serializer ignores the endpoint object itself.
 */
using System;
using System.Net;
using System.Xml.Serialization;

namespace FlowUtils
{
    [Serializable]
    public sealed class SerializableIpEndPoint
    {
        public SerializableIpEndPoint()
        {

        }

        [XmlIgnore]
        public IPEndPoint IpEndPoint { get; set; }

        public string StringRepresentation
        {
            get => IpEndPoint.Address.ToString() + ";" + IpEndPoint.Port.ToString();
            set
            {
                // Parsing splits on ';', which addresses do not contain; an address string
                // followed by ";443" gives port 443.
                var fragments = value.Split(';');
                IpEndPoint = new IPEndPoint(IPAddress.Parse(fragments[0]), int.Parse(fragments[1]));
            }
        }
    }
}
