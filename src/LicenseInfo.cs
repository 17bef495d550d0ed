/*
 * Holds license state for one product. The constructor that takes a path looks for the license
 * file; when it is missing, it marks a trial and probes month-stamped variants of the path. The
 * RC2 key and IV for that constructor come from string-table entries. Most accessors pass this
 * instance and their arguments to a method from the store opened by ResourceLoader and cast the
 * returned object. GetInstance lazily creates a shared instance with no path, so the file-hash
 * methods need an instance built with one.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Security.Cryptography;
using System.Text;

internal sealed class LicenseInfo
{
    private static LicenseInfo instance;
    private readonly TaldadexProduct product;
    private string filePath;
    private NameValueCollection settings;
    private bool isTrial;
    /// <summary>
    /// Replaced by the key-and-IV constructor; only the parameterless path keeps this default RC2
    /// instance.
    /// </summary>
    private readonly SymmetricAlgorithm cipher = new RC2CryptoServiceProvider();

    // Public key blob placeholder.
    private readonly byte[] publicKeyBlob = new byte[] { 0x00 };

    private LicenseInfo()
    {
        settings = new NameValueCollection();
    }

    private LicenseInfo(byte[] key, byte[] iv) : this()
    {
        cipher = new RC2CryptoServiceProvider
        {
            Key = key,
            IV = iv
        };
    }

    private LicenseInfo(string licensePath, TaldadexProduct licensedProduct)
        : this(Encoding.ASCII.GetBytes(StringTable.aun(-1748552340)),
            Encoding.ASCII.GetBytes(StringTable.aun(-1748552377)))
    {
        filePath = licensePath;
        product = licensedProduct;
        if (!File.Exists(filePath))
        {
            // The trial flag is set whenever the given file is missing, even if a month-stamped
            // file is found below.
            isTrial = true;
            var now = DateTime.Now;
            var i = 0;
            // Steps 28 days at a time over six months from now, about seven probes. Since every
            // calendar month has at least 28 days, no month in that window is skipped, though one
            // can be tried twice. The first existing file wins.
            while (now < DateTime.Now.AddMonths(6))
            {
                var path = licensePath;
                var oldValue = StringTable.aun(-1748552362);
                var newValue = StringTable.aun(-1748552540);
                // The year is written as its offset from 2000, followed by the month formatted
                // with a table format string.
                i = now.Year - 2000;
                var text = i.ToString();
                i = now.Month;
                var text2 = path.Replace(oldValue, newValue + text + i.ToString(StringTable.aun(-1748552528)) + StringTable.aun(-1748552520));
                if (File.Exists(text2))
                {
                    filePath = text2;
                    break;
                }

                now = now.AddDays(28.0);
            }
        }
    }

    public static LicenseInfo GetInstance()
    {
        // Uses the parameterless constructor, so the shared instance has no file path, no product
        // and no trial flag.
        instance ??= new LicenseInfo();

        return instance;
    }

    public static void RecordActivation(string licensePath, TaldadexProduct licensedProduct)
    {
        // Passes the path and product to the store method; nothing is returned to the caller.
        ResourceLoader.OpenStore().ekr(ResourceLoader.GetResourceStream(), "&.oOf'GD5u", new object[] {licensePath, licensedProduct});
    }

    public string GetFileHashText()
    {
        var array = ComputeFileHash();
        var stringBuilder = new StringBuilder();
        for (var index = 0;
             index < array.Length;
             index++) stringBuilder.Append(array[index].ToString(StringTable.aun(-1748557442)));

        return stringBuilder.ToString();
    }

    public byte[] ComputeFileHash()
    {
        using var mD = MD5.Create();
        // Reads the whole file at filePath; as FileStream does, it throws when the path is null or
        // the file does not exist.
        using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            var result = mD.ComputeHash(fileStream);
            fileStream.Close();
            return result;
        }
    }

    public bool IsTrialLicense()
    {
        return isTrial;
    }

    public string GetSettingValue(string targetDirectoryString)
    {
        return (string) ResourceLoader.OpenStore().abe(ResourceLoader.GetResourceStream(), "&.oPm'K$XB", new object[] {this, targetDirectoryString});
    }

    public string GetLicenseeName()
    {
        return (string) ResourceLoader.OpenStore().abe(ResourceLoader.GetResourceStream(), "&.oP/'K$XB", new object[] {this});
    }

    public DateTime GetExpiryDate()
    {
        return (DateTime) ResourceLoader.OpenStore().abe(ResourceLoader.GetResourceStream(), "&.oPi'Eo6g", new object[] {this});
    }

    public string GetProductCode()
    {
        return (string) ResourceLoader.OpenStore().abe(ResourceLoader.GetResourceStream(), "&.oPf'IX_5", new object[] {this});
    }

    private DateTime GetStartDate()
    {
        return (DateTime) ResourceLoader.OpenStore().abe(ResourceLoader.GetResourceStream(), "&.oPR'JpRA", new object[] {this});
    }

    public string GetSettingText(string targetPcap)
    {
        return (string) ResourceLoader.OpenStore().abe(ResourceLoader.GetResourceStream(), "&.oOo'N>ha", new object[] {this, targetPcap});
    }

    public Stream OpenSettingStream(string pcapString)
    {
        return (Stream) ResourceLoader.OpenStore().abe(ResourceLoader.GetResourceStream(), "&.oP<'NZ%d", new object[] {this, pcapString});
    }

    public bool TryGetSetting(out string text)
    {
        object[] array = {this, null};
        MethodBridge bridge = ResourceLoader.OpenStore();
        var stream = ResourceLoader.GetResourceStream();
        bool obj;
        try
        {
            obj = (bool) bridge.abe(stream, "&.oOA'LW]Q", array);
        }
        finally
        {
            // The forwarded call writes its output into array[1]. Copying it in finally assigns
            // text on every path, including when the call throws.
            text = (string) array[1];
        }

        return obj;
    }

    public byte[] ApplyCipher(byte[] input, byte[] key)
    {
        return (byte[]) ResourceLoader.OpenStore().abe(ResourceLoader.GetResourceStream(), "&.oOa'LNWP", new object[] {this, input, key});
    }

    public string GetActivationKey()
    {
        return (string) ResourceLoader.OpenStore().abe(ResourceLoader.GetResourceStream(), "&.oOc'H\\),", new object[] {this});
    }

    public enum TaldadexProduct
    {
        NetworkMinerProfessional,

        CapLoader
    }
}
