/*
 * Prints SourcePreview's formatted output for the file named as the first argument.
 */
using System;
using System.IO;
using LumenCode.Core;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- FILE");
    return 2;
}
Console.Out.Write(SourcePreview.Format(File.ReadAllText(args[0]), args[0]));
return 0;
