using System.Reflection;
using System.Security;
using PowerArgs;

namespace Evmeto.AutomationPortal.Db.Cmd;

/// <summary>
/// Represents a secure string argument that can be revealed and accessed securely.
/// </summary>
[ArgReviverType]
public class SecureStringArgumentEx
{
    private readonly SecureStringArgument _secureStringArgument;

    /// <summary>
    /// Creates the wrapped PowerArgs argument through reflection, looking up a constructor with a
    /// single string parameter whether it is public or not.
    /// </summary>
    public SecureStringArgumentEx(string name)
    {
        Name = name;
        var secureStringArgumentType = typeof(SecureStringArgument);
        var ctor = secureStringArgumentType.GetConstructor(
            BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public,
            null,
            new[] { typeof(string) },
            null);
        // Fails loudly when the expected constructor is absent, so a change in the library
        // surfaces at construction rather than later.
        if (ctor == null)
        {
            throw new InvalidOperationException($"Constructor for {secureStringArgumentType.Name} with string parameter not found.");
        }
        _secureStringArgument = (SecureStringArgument)ctor.Invoke((new object[] { name }));
    }

    /// <summary>
    /// Gets the name of the secure string argument.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Converts the secure string to a nonsecure string.
    /// </summary>
    /// <returns> A nonsecure string representation of the secure string. </returns>
    public string? ConvertToNonsecureString()
    {
        // An empty input is turned into null so callers can treat "no password given" and "empty
        // password" the same way.
        var nonsecureString = _secureStringArgument.ConvertToNonsecureString();
        if (String.IsNullOrEmpty(nonsecureString)) 
        {
            nonsecureString = null;
        }
        return nonsecureString;
    }

    /// <summary>
    /// A reviver method that takes key and val semi arguments and returns an object that is expected to be used.
    /// </summary>
    [ArgReviver]
    public static SecureStringArgumentEx Revive(string key, string val)
    {
        // Builds the secure string one character at a time from the raw command-line value and
        // makes it read-only before handing it out.
        SecureStringArgumentEx secString = new SecureStringArgumentEx(key) { SecureString = new SecureString() };
        foreach (char c in val)
        {
            secString.SecureString.AppendChar(c);
        }

        secString.SecureString.MakeReadOnly();
        return secString;
    }

    private SecureString? SecureString 
    {
        get => _secureStringArgument.SecureString;
        // The wrapped argument exposes no setter, so the backing field named "secureString" is set
        // by reflection; a missing field throws instead of silently leaving the value unset.
        init
        {
            var @field = typeof(SecureStringArgument).GetField("secureString", BindingFlags.NonPublic | BindingFlags.Instance);
            if (@field == null)
            {
                throw new InvalidOperationException("Field 'secureString' not found on SecureStringArgument.");
            }
            @field.SetValue(_secureStringArgument, value);
        }
    }
}
