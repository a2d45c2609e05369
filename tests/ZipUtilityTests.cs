/*
 * xUnit tests run ZipUtility against real files in a fresh temporary folder for each test, then
 * check the results by reading the archives back with SharpZipLib directly. Write lays out the
 * source files, Entries turns an archive into name-content pairs sorted by name, and each test
 * compares those pairs with the expected text. Besides round trips, the tests require exact error
 * messages for empty names. They also require an IOException, with no file written, for an entry
 * whose name climbs above the target folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using TelteRo.ZipManager;
using Xunit;

public class ZipUtilityTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own folder, and Dispose
    /// removes that folder with everything inside.
    /// </summary>
    private readonly string tmp = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(tmp, true);

    private string Write(string name, string text)
    {
        string path = Path.Combine(tmp, name);
        // Creates any missing parent folders so nested names such as in/sub/b.txt can be written;
        // a folder that already exists is left as is.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    // 讀出 zip 內每個 entry 的名稱與內容
    private static (string, string)[] Entries(string zipfile)
    {
        using var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(zipfile);
        // Sorting by name keeps the result the same whatever order the entries were stored in the
        // archive.
        return zip.Cast<ZipEntry>()
            .Select(e => (e.Name, new StreamReader(zip.GetInputStream(e)).ReadToEnd()))
            .OrderBy(e => e.Name).ToArray();
    }

    [Fact]
    public void ZipFile_HoldsOneEntryWithTheFilesBytes()
    {
        string src = Write("f.txt", "hello");
        ZipUtility.ZipFile(src, Path.Combine(tmp, "f.zip"));
        var entries = Entries(Path.Combine(tmp, "f.zip"));
        Assert.Single(entries);
        Assert.Equal("hello", entries[0].Item2);
    }

    [Fact]
    public void UnZipFile_PutsEveryEntryUnderTheFolder()
    {
        Write("in/a.txt", "A");
        Write("in/sub/b.txt", "B");
        ZipUtility.ZipDirectory(Path.Combine(tmp, "in"), Path.Combine(tmp, "d.zip"));
        string outDir = Path.Combine(tmp, "out");
        ZipUtility.UnZipFile(Path.Combine(tmp, "d.zip"), outDir);
        Assert.Equal("A", File.ReadAllText(Path.Combine(outDir, "a.txt")));
        Assert.Equal("B", File.ReadAllText(Path.Combine(outDir, "sub", "b.txt")));

        using (var zip = new ZipOutputStream(File.Create(Path.Combine(tmp, "up.zip"))))
            zip.PutNextEntry(new ZipEntry("../x.txt"));
        Assert.Throws<IOException>(() => ZipUtility.UnZipFile(Path.Combine(tmp, "up.zip"), outDir));
        Assert.False(File.Exists(Path.Combine(tmp, "x.txt")));
    }

    [Fact]
    public void ZipDirectory_NamesEntriesRelativeToTheFolder()
    {
        Write("data/metadata.csv", "m");
        Write("data/data.txt", "d");
        Write("data/sub/data.bin", "s");
        // 以相對路徑呼叫, 如同 "dotnet run --project example -- ZipDirectory data d.zip"
        Environment.CurrentDirectory = tmp;
        ZipUtility.ZipDirectory("data", Path.Combine(tmp, "d.zip"));
        // The expected names carry no data/ prefix and use a forward slash for the subfolder.
        Assert.Equal(new[] { ("data.txt", "d"), ("metadata.csv", "m"), ("sub/data.bin", "s") },
            Entries(Path.Combine(tmp, "d.zip")));
    }

    [Fact]
    public void ZipDirectory_RefusesEmptyNames()
    {
        Assert.Equal("The zip file name is bogus",
            Assert.Throws<ArgumentException>(() => ZipUtility.ZipDirectory(tmp, "")).Message);
        Assert.Equal("Directory path must be a non-empty string",
            Assert.Throws<ArgumentException>(() => ZipUtility.ZipDirectory("", Path.Combine(tmp, "d.zip"))).Message);
    }

    [Fact]
    public void UnZipFileTo_PutsSubfolderEntriesUnderTheFolder()
    {
        Write("in/sub/b.txt", "B");
        ZipUtility.ZipDirectory(Path.Combine(tmp, "in"), Path.Combine(tmp, "d.zip"));
        ZipUtility.UnZipFileTo(Path.Combine(tmp, "d.zip"), Path.Combine(tmp, "out"));
        Assert.Equal("B", File.ReadAllText(Path.Combine(tmp, "out", "sub", "b.txt")));
    }

    [Fact]
    public void UnZipFileTo_RefusesEmptyNamesAndEntriesOutsideTheFolder()
    {
        Assert.Equal("The zip file name is bogus",
            Assert.Throws<ArgumentException>(() => ZipUtility.UnZipFileTo("", tmp)).Message);
        Assert.Equal("Directory path must be a non-empty string",
            Assert.Throws<ArgumentException>(() => ZipUtility.UnZipFileTo(Path.Combine(tmp, "e.zip"), "")).Message);

        string zipfile = Path.Combine(tmp, "evil.zip");
        using (var zip = new ZipOutputStream(File.Create(zipfile)))
        {
            zip.PutNextEntry(new ZipEntry("../x.txt"));
            zip.Write(Encoding.UTF8.GetBytes("x"));
        }
        Assert.Throws<IOException>(() => ZipUtility.UnZipFileTo(zipfile, Path.Combine(tmp, "out")));
        // Nothing may land one level up from out, which is tmp itself.
        Assert.False(File.Exists(Path.Combine(tmp, "x.txt")));
    }
}
