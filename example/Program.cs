/*
 * Command-line front end that picks one watermark method by its first argument and passes it the
 * input path, the output path and the text or picture path.
 */
using System;
using System.Collections.Generic;
using WaterMarkAlrano;

// Usage: Example.exe <job> <input> <output> <text-or-picture>
class Program
{
    static int Main(string[] args)
    {
        WaterMark waterMark = new WaterMark();
        // Every job takes the same three strings in order (input, output, then text or picture
        // path), so one table can hold them all.
        Dictionary<string, Action<string, string, string>> jobs = new Dictionary<string, Action<string, string, string>>
        {
            { "pdf-text", waterMark.AddPdfWatermarkText },
            { "pdf-text2", waterMark.AddPdfWatermarkText2 },
            { "pdf-picture", waterMark.AddPdfWatermarkPicture },
            { "excel-text", waterMark.AddExcelWatermarkText },
            { "excel-picture", waterMark.AddExcelWatermarkPicture },
            { "ppt-text", waterMark.AddPptWatermarkText },
            { "ppt-picture", waterMark.AddPptWatermarkPicture },
        };
        // A wrong argument count or an unknown job name prints the usage, built from the table's
        // keys so it always lists every job, and exits with 2.
        if (args.Length != 4 || !jobs.ContainsKey(args[0]))
        {
            Console.Error.WriteLine("usage: Example.exe <" + string.Join("|", jobs.Keys) + "> <input> <output> <text-or-picture>");
            return 2;
        }

        jobs[args[0]](args[1], args[2], args[3]);
        return 0;
    }
}
