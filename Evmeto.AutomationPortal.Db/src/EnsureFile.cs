/*
 * Guard that throws an argument exception for a blank path, or FileNotFoundException naming the
 * path when the file is absent.
 */
using System.IO;
using EnsureThat;

namespace Evmeto.AutomationPortal.Db;

public static class EnsureFile
{
    public static void Exists(string filePath)
    {
        EnsureArg.IsNotNullOrWhiteSpace(filePath, nameof(filePath));

        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("File not found: " + filePath);
        }
    }
}
