/*
 * Runs the ZipUtility method named by the first argument on the next two arguments; any exception,
 * including too few arguments, prints its message and exits with 1, and success exits with 0.
 */
using System;
using TelteRo.ZipManager;

// 範例: dotnet run --project example -- METHOD IN OUT
try
{
    switch (args[0])
    {
        case "ZipFile": ZipUtility.ZipFile(args[1], args[2]); break;
        case "UnZipFile": ZipUtility.UnZipFile(args[1], args[2]); break;
        case "ZipDirectory": ZipUtility.ZipDirectory(args[1], args[2]); break;
        case "UnZipFileTo": ZipUtility.UnZipFileTo(args[1], args[2]); break;
        default: throw new ArgumentException("Unknown method: " + args[0]);
    }
}
catch (Exception ex)
{
    Console.WriteLine(ex.Message);
    return 1;
}
return 0;
