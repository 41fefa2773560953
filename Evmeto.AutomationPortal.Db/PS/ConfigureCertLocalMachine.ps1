# Creates the column master key certificate CN=<Name> in LocalMachine\My when it is not there yet,
# gives <User> read access to its private key, and prints its thumbprint.
param(
    [Parameter(Mandatory = $true)][string]$Name,
    [Parameter(Mandatory = $true)][string]$User
)
$ErrorActionPreference = 'Stop'
$cert = Get-ChildItem -Path Cert:\LocalMachine\My | Where-Object { $_.Subject -eq "CN=$Name" } | Select-Object -First 1
if (-not $cert) {
    $cert = New-SelfSignedCertificate -Subject "CN=$Name" -CertStoreLocation Cert:\LocalMachine\My -KeyExportPolicy Exportable -Type DocumentEncryptionCert -KeyUsage DataEncipherment -KeySpec KeyExchange
}

$key = [System.Security.Cryptography.X509Certificates.RSACertificateExtensions]::GetRSAPrivateKey($cert)
if ($key -is [System.Security.Cryptography.RSACng]) {
    $keyFile = Join-Path $env:ProgramData "Microsoft\Crypto\Keys\$($key.Key.UniqueName)"
} else {
    $keyFile = Join-Path $env:ProgramData "Microsoft\Crypto\RSA\MachineKeys\$($key.CspKeyContainerInfo.UniqueKeyContainerName)"
}
$acl = Get-Acl -Path $keyFile
$acl.AddAccessRule((New-Object System.Security.AccessControl.FileSystemAccessRule($User, 'Read', 'Allow')))
Set-Acl -Path $keyFile -AclObject $acl

$cert.Thumbprint
