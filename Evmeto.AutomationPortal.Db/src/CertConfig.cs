/*
 * Finds or makes the certificate that protects the column master key, and returns its thumbprint.
 * It works in one store: current user or local machine. Every certificate step runs through
 * CertUtils scripts in the inherited PsFolder. Found, created and updated certificates are all
 * reported through the logger, with a note on what must still be done for the given user.
 */
namespace Evmeto.AutomationPortal.Db;

using EnsureThat;

public class CertConfig : ConfigBase, ICertConfig
{
	private readonly CertStoreEnum _certStore;

	public CertConfig(
		CertStoreEnum certStore,
		IConfigLogger logger) : base(logger)
	{
		// The logger has already been passed to the base constructor, so this check runs after it
		// has been stored.
		EnsureArg.IsNotNull(logger, nameof(logger));
		_certStore = certStore;
	}

	public CertStoreEnum CertStore => _certStore;

	/// <summary>
	/// Returns the thumbprint of an existing certificate, or of a new one when certCreate is true.
	/// Any path that ends without a thumbprint throws.
	/// </summary>
	public string CreateMasterKeyCert(string name, bool certCreate, string user)
	{
		LogInfo($"Trying to retrieve certificate {name}...");
		string certThumbprint = CertUtils.GetCert(_certStore, name, PsFolder);
		// GetCert returns the script's trimmed output, so an empty string means no certificate
		// with that name was found.
		if (String.IsNullOrEmpty(certThumbprint))
		{
			LogWarning($"Certificate {name} was not found in certificate store {_certStore}.");
			if (certCreate)
			{
				// A current user certificate is created without the user. So the warning asks for
				// a manual pfx export and import. The local machine script is given the user.
				switch (_certStore)
				{
					case CertStoreEnum.CurrentUser:
						LogInfo("Creating new column encryption certificate in current user store...");
						LogWarning($"***** NOTE: The new certificate must be exported with private key (pfx), and imported into the user store for {user} ******");
						certThumbprint = CertUtils.CreateUserCert(name, PsFolder);
						break;
					case CertStoreEnum.LocalMachine:
						LogInfo("Creating new column encryption certificate in local machine store...");
						certThumbprint = CertUtils.CreateLocalMachineCert(name, user, PsFolder);
						break;
				}
			}
			else
			{
				LogInfo("No certificate was created.");
			}
		}
		else
		{
			LogInfo($"Using existing certificate {name} for column encryption...");
			switch (_certStore)
			{
				case CertStoreEnum.CurrentUser:
					LogWarning($"***** NOTE: Ensure the certificate is imported in the user store for user {user} *****");
					break;
				case CertStoreEnum.LocalMachine:
					LogWarning($"***** NOTE: Ensure user {user} has read permissions on certificate {name} *****");
					break;
			}
		}
		// One check covers several cases: no certificate found with certCreate false, a store
		// value that matches neither case, or a create script that printed nothing.
		if (String.IsNullOrEmpty(certThumbprint))
		{
			throw new ApplicationException("No column encryption certificate.");
		}

		return certThumbprint;
	}

	/// <summary>
	/// Unlike CreateMasterKeyCert, this never creates a certificate, and it throws at once when the
	/// name is missing. Only the local machine store runs a script again, and that script's output
	/// becomes the returned thumbprint.
	/// </summary>
	public string UpdateMasterKeyCert(string name, string user)
	{
		LogInfo($"Trying to retrieve existing certificate {name} from certificate store {_certStore}...");
		string certThumbprint = CertUtils.GetCert(_certStore, name, PsFolder);
		if (String.IsNullOrEmpty(certThumbprint))
		{
			throw new ApplicationException($"No column encryption certificate {name} was found.");
		}

		switch (_certStore)
		{
			case CertStoreEnum.CurrentUser:
				LogInfo("Found existing column encryption certificate in current user store...");
				LogWarning($"***** NOTE: make sure the certificate is exported with private key (pfx), and imported into the user store for {user} ******");
				break;
			case CertStoreEnum.LocalMachine:
				LogInfo("Configuring existing column encryption certificate in local machine store...");
				certThumbprint = CertUtils.UpdateLocalMachineCert(name, user, PsFolder);
				break;
		}

		return certThumbprint;
	}
}
