// Stand-in for the Standard.Licensing package, which NuGet does not serve here. It holds only what
// the service's licence check calls. A licence file is XML: <License> with Type, Expiration and
// Signature elements. The signature is an ECDSA P-256/SHA-256 signature (DER, base64) over the
// licence element without its Signature, written without formatting, in UTF-8.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Standard.Licensing;

public enum LicenseType
{
    Trial,
    Standard,
    Subscription,
}

public class License
{
    private readonly XElement _xml;

    private License(XElement xml)
    {
        _xml = xml;
    }

    public LicenseType Type => Enum.Parse<LicenseType>(Read("Type"));

    public DateTime Expiration => DateTime.Parse(Read("Expiration"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

    public static License Load(string xmlString)
    {
        return new License(XElement.Parse(xmlString));
    }

    public ValidationChain Validate()
    {
        return new ValidationChain(this);
    }

    internal bool HasValidSignature(string publicKey)
    {
        var signature = _xml.Element("Signature")?.Value;
        if (signature == null)
            return false;
        var signed = new XElement(_xml);
        signed.Element("Signature")!.Remove();
        using var ecdsa = ECDsa.Create();
        ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
        return ecdsa.VerifyData(Encoding.UTF8.GetBytes(signed.ToString(SaveOptions.DisableFormatting)),
            Convert.FromBase64String(signature), HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
    }

    private string Read(string name)
    {
        return _xml.Element(name)?.Value ?? throw new FormatException($"The licence has no {name}.");
    }
}

public class ValidationFailure
{
    public string Message { get; }
    public string HowToResolve { get; }

    public ValidationFailure(string message, string howToResolve)
    {
        Message = message;
        HowToResolve = howToResolve;
    }
}

/// <summary>
/// Checks run by AssertValidLicense, in the order they were added. When limits the check just
/// before it to the licences that its predicate holds for.
/// </summary>
public class ValidationChain
{
    private readonly License _license;
    private readonly List<(Func<License, ValidationFailure?> Check, Func<License, bool> Applies)> _checks = new();

    internal ValidationChain(License license)
    {
        _license = license;
    }

    public ValidationChain ExpirationDate(DateTime systemDateTime)
    {
        _checks.Add((license => license.Expiration < systemDateTime
            ? new ValidationFailure("The licence has expired.", "Renew the licence.")
            : null, _ => true));
        return this;
    }

    public ValidationChain When(Func<License, bool> predicate)
    {
        _checks[^1] = (_checks[^1].Check, predicate);
        return this;
    }

    public ValidationChain And()
    {
        return this;
    }

    public ValidationChain Signature(string publicKey)
    {
        _checks.Add((license => license.HasValidSignature(publicKey)
            ? null
            : new ValidationFailure("The licence's signature is not valid.", "Use the licence file as it was issued."), _ => true));
        return this;
    }

    public IEnumerable<ValidationFailure> AssertValidLicense()
    {
        return _checks
            .Where(check => check.Applies(_license))
            .Select(check => check.Check(_license))
            .OfType<ValidationFailure>()
            .ToList();
    }
}
