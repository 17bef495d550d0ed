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

        /// <summary>
        /// The getter joins with ';' but the setter splits on a tab, so a value read back from the
        /// getter does not parse.
        /// </summary>
        public string StringRepresentation
        {
            get => IpEndPoint.Address.ToString() + ";" + IpEndPoint.Port.ToString();
            set
            {
                var fragments = value.Split('\t');
                IpEndPoint = new IPEndPoint(IPAddress.Parse(fragments[0]), int.Parse(fragments[1]));
            }
        }
    }
}
