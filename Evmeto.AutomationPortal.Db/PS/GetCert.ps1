# Prints the thumbprint of the certificate named CN=<Name> in <CertStore>\My (CurrentUser or
# LocalMachine), or nothing when there is none.
param(
    [Parameter(Mandatory = $true)][string]$Name,
    [Parameter(Mandatory = $true)][string]$CertStore
)
$ErrorActionPreference = 'Stop'
$cert = Get-ChildItem -Path "Cert:\$CertStore\My" | Where-Object { $_.Subject -eq "CN=$Name" } | Select-Object -First 1
if ($cert) { $cert.Thumbprint }
