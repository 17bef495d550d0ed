/*
 * Holds user preferences for input parsing, data grid columns and tabs, flow timeouts, external
 * "Open With" programs and an API key. Each preference is a property whose attributes set the
 * label, grouping and help text a property grid shows. Most properties pass straight through to
 * private fields, and the field initializers are the defaults. The two timeout getters turn stored
 * seconds into TimeSpans, with zero meaning no limit. The API key is held only as an IV-prefixed
 * ciphertext byte array: its string property encrypts on set and decrypts on get through the
 * shared cipher field, which the setter needs to be non-null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

public sealed partial class AppDataPaths
{
    /// <summary>
    /// Shared by both directions of the API key property. Its IV is overwritten on every get and
    /// every set, so only its key carries over between calls.
    /// </summary>
    private SymmetricAlgorithm cipher = null;
    /// <summary>
    /// Null until assigned through ExternalApplications, and RemoveApplication dereferences it.
    /// </summary>
    private List<ExternalApplication> externalApplications = null;

    private bool identifyProtocols = false;
    private bool showEmptyFlows = false;
    private bool showHostsOperatingSystem = false;
    private bool showHostsCountries = false;
    private ColoringStyle coloringRules = ColoringStyle.Zebra;
    private bool autoResizeColumns = false;
    private bool detectDuplicateFrames = false;
    /// <summary>
    /// Nullable, so null stays distinct from an explicit true or false; it starts as null.
    /// </summary>
    private bool? checkUpdatesOnStartup = null;

    /// <summary>
    /// Layout is the cipher's IV followed by the ciphertext, as the API key setter writes it and
    /// its getter reads it back.
    /// </summary>
    private byte[] apiKeyBytes = null;

    private bool parseDns = true;
    private bool showGanttChart = true;
    private bool showAlexaDomainFlows = true;
    private bool calculateRegularity = true;
    private bool showHostsAlexaDomain = true;
    private bool flowsTabEnabled = true;
    private bool servicesTabEnabled = true;
    private bool hostsTabEnabled = true;
    private AsnTarget asnTarget = AsnTarget.None;
    private bool colorizeFlowIds = true;
    private float defaultFontSize = 8.25f;
    /// <summary>
    /// Seconds. GetTcpTimeout maps 0 to TimeSpan.MaxValue, and ushort caps the value at 65535
    /// seconds, about 18.2 hours.
    /// </summary>
    private ushort flowTimeoutTcp = 7200;
    private ushort flowTimeout = 60;

    public AppDataPaths()
    {

    }

    /// <summary>
    /// DisplayName, Category and Description come from System.ComponentModel and set the label,
    /// grouping and help text a PropertyGrid shows for each property.
    /// </summary>
    [DisplayName("Identify Protocols")]
    [Category("Default Input Settings")]
    public bool IdentifyProtocols
    {
        get => identifyProtocols; 
        set => identifyProtocols = value; 
    }

    [Description("Display flows without any application layer data, such as port scans")]
    [DisplayName("Show Empty Flows")]
    [Category("Default Input Settings")]
    public bool ShowEmptyFlows 
    { 
        get => showEmptyFlows; 
        set => showEmptyFlows = value; 
    }

    [Category("Default Input Settings")]
    [DisplayName("Parse DNS")]
    public bool ParseDns
    {
        get => parseDns; 
        set => parseDns = value; 
    }

    [Description("You will need to releoad the PCAP dataset (by pressing F5) after updating this setting.")]
    [Category("Data Grid Columns")]
    [DisplayName("Flows - Show Gantt Chart")]
    public bool ShowGanttChart 
    { 
        get => showGanttChart; 
        set => showGanttChart = value; 
    }

    [Description("You will need to releoad the PCAP dataset (by pressing F5) after updating this setting.")]
    [Category("Data Grid Columns")]
    [DisplayName("Flows - Show Alexa Domain")]
    public bool ShowAlexaDomain 
    { 
        get => showAlexaDomainFlows; 
        set => showAlexaDomainFlows = value; 
    }
    
    [Description("You will need to releoad the PCAP dataset (by pressing F5) after updating this setting.")]
    [Category("Data Grid Columns")]
    [DisplayName("Services - Calculate Regularity and Period")]
    public bool CalculateRegularity 
    { 
        get => calculateRegularity; 
        set => calculateRegularity = value; 
    }

    [Description("You will need to releoad the PCAP dataset (by pressing F5) after updating this setting.")]
    [Category("Data Grid Columns")]
    [DisplayName("Hosts - Show Alexa Domain")]
    public bool HostsShowAlexaDomain 
    { 
        get => showHostsAlexaDomain; 
        set => showHostsAlexaDomain = value; 
    }

    [Description("You will need to releoad the PCAP dataset (by pressing F5) after updating this setting.")]
    [Category("Data Grid Columns")]
    [DisplayName("Hosts - Show Operating System")]
    public bool HostsShowOperatingSystem 
    { 
        get => showHostsOperatingSystem; 
        set => showHostsOperatingSystem = value; 
    }

    [Description("You will need to releoad the PCAP dataset (by pressing F5) after updating this setting.")]
    [Category("Data Grid Columns")]
    [DisplayName("Hosts - Show Countries")]
    public bool HostsShowCountries 
    { 
        get => showHostsCountries; 
        set => showHostsCountries = value; 
    }

    [Description("You will need to releoad the PCAP dataset (by pressing F5) after updating this setting.")]
    [Category("Data Grid Tabs")]
    public bool EnableFlowsTab
    {
        get => flowsTabEnabled; 
        set => flowsTabEnabled = value; 
    }

    [Description("You will need to releoad the PCAP dataset (by pressing F5) after updating this setting.")]
    [Category("Data Grid Tabs")]
    public bool EnableServicesTab
    { 
        get => servicesTabEnabled; 
        set => servicesTabEnabled = value; 
    }

    [Description("You will need to releoad the PCAP dataset (by pressing F5) after updating this setting.")]
    [Category("Data Grid Tabs")]
    public bool EnableHostsTab
    { 
        get => hostsTabEnabled; 
        set => hostsTabEnabled = value; 
    }

    /// <summary>
    /// The getter hands out the field itself, so edits made to the returned list change the
    /// settings directly.
    /// </summary>
    [DisplayName("External Applications for \"Open With...\"")]
    public List<ExternalApplication> ExternalApplications 
    { 
        get => externalApplications; 
        set => externalApplications = value; 
    }

    [Description("You will need to releoad the PCAP dataset (by pressing F5) after updating this setting.")]
    [DisplayName("Show ASN for")]
    public AsnTarget ShowAsnFor 
    { 
        get => asnTarget; 
        set => asnTarget = value; 
    }

    public ColoringStyle ColoringRules 
    { 
        get => coloringRules; 
        set => coloringRules = value; 
    }

    [DisplayName("Colorize Numbers in Flow_ID Column")]
    public bool ColorizeFlowIdNumbers 
    { 
        get => colorizeFlowIds; 
        set => colorizeFlowIds = value; 
    }

    [Description("Default font size in data grids (Flows, Hosts). A \"normal\" font size is 8.25.")]
    [DisplayName("Default Font Size")]
    public float DefaultFontSize 
    { 
        get => defaultFontSize; 
        set => defaultFontSize = value; 
    }

    [Description("Automatically adjust column widths in data grids (Flows, Hosts) to fit the content.")]
    [DisplayName("Auto-Resize Columns")]
    public bool AutoResizeColumns 
    { 
        get => autoResizeColumns; 
        set => autoResizeColumns = value; 
    }

    [Description("Time after an inactive TCP flow is considered closed (0 = unlimited, 3600 = 1 hour, 7200 = two hours [default]).")]
    [DisplayName("Flow Timeout TCP (seconds)")]
    public ushort FlowTimeoutTcp
    { 
        get => flowTimeoutTcp; 
        set => flowTimeoutTcp = value; 
    }

    [Description("Time after an inactive UDP/SCTP/ICMP/etc (non-TCP) flow is considered closed (0 = unlimited, 60 = 1 min [default], 3600 = 1 hour ).")]
    [DisplayName("Flow Timeout (seconds)")]
    public ushort FlowTimeout 
    { 
        get => flowTimeout; 
        set => flowTimeout = value; 
    }

    /// <summary>
    /// Example: FlowTimeoutTcp 7200 gives 2:00:00. A value of 0 skips the branch and yields
    /// TimeSpan.MaxValue, the largest span, which stands for the "unlimited" the description
    /// promises.
    /// </summary>
    public TimeSpan GetTcpTimeout()
    {
        if (flowTimeoutTcp > 0)
        {
            return TimeSpan.FromSeconds(flowTimeoutTcp);
        }
        return TimeSpan.MaxValue;
    }

    /// <summary>
    /// Same mapping for non-TCP flows: the default 60 gives one minute, and 0 gives
    /// TimeSpan.MaxValue.
    /// </summary>
    public TimeSpan GetTimeout()
    {
        if (flowTimeout > 0)
        {
            return TimeSpan.FromSeconds(flowTimeout);
        }
        return TimeSpan.MaxValue;
    }

    [Description("Detect and alert on identical frames from separate PCAP files, for example when loading two identical files.")]
    [DisplayName("Detect Duplicate Frames")]
    public bool DetectDuplicateFrames
    {
        get => detectDuplicateFrames; 
        set => detectDuplicateFrames = value; 
    }

    [Description("Automatically check for new releases of CapLoader when starting the application.")]
    [DisplayName("Check for Updates on Startup")]
    public bool? CheckUpdatesOnStartup
    {
        get => checkUpdatesOnStartup; 
        set => checkUpdatesOnStartup = value; 
    }

    /// <summary>
    /// XmlIgnore keeps the plain-text key out of XML serialization; the encrypted bytes are the
    /// only copy held.
    /// </summary>
    [XmlIgnore]
    [DisplayName("Hybrid-Analysis API Key")]
    [Description("Hybrid-Analysis API Key. Instructions for creating a free API key can be found on https://team.vxstream-sandbox.com/")]
    public string HybridAnalysisApiKey
    {
        get
        {
            try
            {
                // A null byte array makes the MemoryStream constructor throw, and the catch turns
                // that into an empty string; this is what happens before any key has been set.
                using (MemoryStream stream = new MemoryStream(GetApiKeyBytes()))
                {
                    // The first IV-length bytes are the IV the setter stored. It must be assigned
                    // to the cipher before CreateDecryptor, because the decryptor takes the IV
                    // current at that moment.
                    byte[] iv = new byte[cipher.IV.Length];
                    stream.Read(iv, 0, iv.Length);
                    cipher.IV = iv;
                    // The decryptor reads from where the IV read left the stream, so only the
                    // ciphertext passes through it.
                    using (CryptoStream cryptoStream = new CryptoStream(stream, cipher.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        using (StreamReader reader = new StreamReader(cryptoStream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch
            { 
                // Any failure, such as a wrong key, corrupt bytes or a padding error, yields an
                // empty string rather than an exception.
                return string.Empty;
            }
        }
        set
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // A fresh random IV on each set means the same key text gives different bytes
                // every time. Writing the IV unencrypted at the front lets the getter recover it.
                cipher.GenerateIV();
                stream.Write(cipher.IV, 0, cipher.IV.Length);
                using (CryptoStream cryptoStream = new CryptoStream(stream, cipher.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    // A null value is stored as the encryption of an empty string.
                    byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
                    cryptoStream.Write(bytes, 0, bytes.Length);
                    // Pushes the padded last block into the MemoryStream. Without it, the array
                    // taken next would lack the tail of the ciphertext.
                    cryptoStream.FlushFinalBlock();
                    stream.Position = 0;
                    // Stores IV plus ciphertext as one array.
                    SetApiKeyBytes(stream.ToArray());
                }
            }
        } 
    }

    public byte[] GetApiKeyBytes()
    {
        return apiKeyBytes;
    }

    public void SetApiKeyBytes(byte[] value)
    {
        this.apiKeyBytes = value;
    }

    /// <summary>
    /// Removes every application whose GetId, which returns its sortOrder, equals id; no entry or
    /// several entries may match.
    /// </summary>
    public void RemoveApplication(int id)
    {
        externalApplications.RemoveAll(x => x.GetId() == id);
    }

    public sealed partial class ExternalApplication
    {
        /// <summary>
        /// Derived from the file name by the Filename setter and never set on its own.
        /// </summary>
        private string name;
        /// <summary>
        /// Null when the file did not exist at the time Filename was assigned.
        /// </summary>
        private Icon icon;
        private string path;
        private string arguments;
        /// <summary>
        /// Returned by GetId and matched against by RemoveApplication.
        /// </summary>
        private int sortOrder;

        public ExternalApplication()
        {
        }

        /// <summary>
        /// The program's path; setting it also takes the name and icon from the file.
        /// </summary>
        public string Filename
        {
            get => path;
            set
            {
                path = value;
                // Example: a path ending in viewer.exe gives the name viewer.
                name = Path.GetFileNameWithoutExtension(value);
                // The existence check stops ExtractAssociatedIcon from throwing for a missing file
                // and leaves the icon null instead.
                icon = File.Exists(value) ? Icon.ExtractAssociatedIcon(value) : null;
            }
        }

        public Icon GetIcon() => icon;

        public string GetName() => name;

        public string GetExtAppPath() => path;

        public int GetId() => sortOrder;

        public bool Equals(ExternalApplication other)
        {
            // Identity is the path, compared ordinally and case-insensitively, so paths differing
            // only in letter case are equal. Name, icon and order are ignored.
            return other != null && string.Equals(path, other.path, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            // Produces the name, a semicolon and the full path, e.g. viewer;tools\viewer.exe.
            return GetName() + ";" + GetExtAppPath();
        }

        public override int GetHashCode()
        {
            // Throws while name is null, as it is before Filename is assigned.
            return name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Only another ExternalApplication can be equal, and the cast then uses the path
            // comparison above.
            return obj is ExternalApplication && Equals((ExternalApplication)obj);
        }
    }

    /// <summary>
    /// Which side of a flow ShowAsnFor applies to; the settings field starts at None.
    /// </summary>
    public enum AsnTarget
    {
        Client,
        Server,
        None
    }
    /// <summary>
    /// Choices for ColoringRules, whose field starts at Zebra.
    /// </summary>
    public enum ColoringStyle
    {
        Zebra,
        Wireshark
    }
}
